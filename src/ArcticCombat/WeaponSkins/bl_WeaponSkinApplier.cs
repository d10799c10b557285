using UnityEngine;

namespace ArcticCombat.WeaponSkins
{
    /// <summary>
    /// Componente que gerencia a aplicação de skins em uma instância de arma.
    /// Adicionado pelo Editor Setup no prefab WEAPONS/'<ArmaNomeDoMesh>'.
    /// </summary>
    [RequireComponent(typeof(bl_Gun))]
    [DisallowMultipleComponent]
    public class bl_WeaponSkinApplier : MonoBehaviour
    {
        [Header("Renderers")]
        [Tooltip("Renderers que receberão a skin. Preencha via Editor Setup.")]
        public Renderer[] Targets;

        private bl_Gun _gun;
        private bl_PlayerReferences _playerRefs;
        private bl_WeaponSkinNetwork _network;
        private bool _isLocalPlayer;

        /// <summary>
        /// Both lookups search parents, so this component must sit under the player object. Without
        /// bl_PlayerReferences _isLocalPlayer stays false, and without bl_WeaponSkinNetwork nothing
        /// is broadcast; the skin is still applied locally.
        /// </summary>
        private void Awake()
        {
            _gun = GetComponent<bl_Gun>();
            _playerRefs = GetComponentInParent<bl_PlayerReferences>();
            _network = GetComponentInParent<bl_WeaponSkinNetwork>();

            if (_playerRefs != null && _playerRefs.photonView != null)
            {
                _isLocalPlayer = _playerRefs.photonView.IsMine;
            }
        }

        /// <summary>
        /// This runs each time the weapon is re-enabled, so switching weapons reapplies the choice
        /// saved in PlayerPrefs.
        /// </summary>
        private void OnEnable()
        {
            // Aplicar skin salva quando arma é ativada
            ApplySelected();
        }

        /// <summary>
        /// Aplica a skin salva (do PlayerPrefs) a esta arma.
        /// </summary>
        public void ApplySelected()
        {
            if (_gun == null)
                return;

            bl_WeaponSkins.ApplySelected(_gun, Targets, false);
        }

        /// <summary>
        /// Aplica um material de skin diretamente.
        /// </summary>
        /// <param name="camo">Material a aplicar</param>
        public void ApplyCamo(Material camo)
        {
            if (_gun == null || camo == null)
                return;

            bl_WeaponSkins.Apply(_gun, camo, Targets);
        }

        /// <summary>
        /// Seleciona uma skin pelo nome e aplica.
        /// Salva no PlayerPrefs e notifica a rede.
        /// </summary>
        public void SelectSkin(string skinName)
        {
            if (_gun == null)
                return;

            var db = bl_WeaponSkinDatabase.Instance;
            if (db == null)
                return;

            var skin = db.GetSkin(_gun.GunID, skinName);
            if (skin == null)
            {
                Debug.LogWarning($"[bl_WeaponSkinApplier] Skin '{skinName}' não encontrada para GunID {_gun.GunID}");
                return;
            }

            // The index is the position in this gun's own list, not in the global Skins list,
            // because that per-gun index is what PlayerPrefs and the RPC carry.
            int index = db.GetIndexOf(_gun.GunID, skin);
            SelectSkinByIndex(index);
        }

        /// <summary>
        /// Seleciona uma skin pelo índice e aplica.
        /// Salva no PlayerPrefs e notifica a rede.
        /// </summary>
        public void SelectSkinByIndex(int index)
        {
            if (_gun == null)
                return;

            var db = bl_WeaponSkinDatabase.Instance;
            if (db == null)
                return;

            // GetSkinByIndex clamps the index, but the index is saved and broadcast exactly as
            // given.
            var skin = db.GetSkinByIndex(_gun.GunID, index);
            if (skin == null)
                return;

            // Salvar e aplicar localmente
            bl_WeaponSkins.SetEquippedIndex(_gun.GunID, index);
            ApplyCamo(skin.Camo);

            // Notificar rede
            if (_isLocalPlayer)
            {
                NotifyNetwork(index);
            }
        }

        /// <summary>
        /// Envia a skin selecionada via RPC para sincronizar com outros jogadores.
        /// </summary>
        private void NotifyNetwork(int skinIndex)
        {
            if (_network != null)
            {
                _network.BroadcastSkin(_gun.GunID, skinIndex);
            }
        }
    }
}
