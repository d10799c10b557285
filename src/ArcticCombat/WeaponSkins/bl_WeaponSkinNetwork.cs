using UnityEngine;
using Photon;
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;

namespace ArcticCombat.WeaponSkins
{
    /// <summary>
    /// Gerencia a sincronização de skins entre jogadores na mesma partida.
    /// Componente único por jogador.
    /// </summary>
    [DisallowMultipleComponent]
    public class bl_WeaponSkinNetwork : MonoBehaviourPun
    {
        private bl_PlayerReferences _refs;
        /// <summary>
        /// This holds the last index sent or received for each gun. The owner replays it to players
        /// who join later.
        /// </summary>
        private readonly Dictionary<int, int> _equippedSkins = new Dictionary<int, int>(); // gunID -> skinIndex

        private void Awake()
        {
            _refs = GetComponent<bl_PlayerReferences>();
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps a disabled player from handling
        /// join events.
        /// </summary>
        private void OnEnable()
        {
            bl_PhotonCallbacks.PlayerEnteredRoom += OnNewPlayerEntered;
        }

        private void OnDisable()
        {
            bl_PhotonCallbacks.PlayerEnteredRoom -= OnNewPlayerEntered;
        }

        /// <summary>
        /// The owner sends the skins saved for its weapons when the player spawns, so the others see
        /// them (and players who join later get them from the cache) without a pick mid-match.
        /// </summary>
        private void Start()
        {
            if (photonView == null || !photonView.IsMine)
                return;

            foreach (var applier in GetComponentsInChildren<bl_WeaponSkinApplier>(true))
            {
                var gun = applier.GetComponent<bl_Gun>();
                if (gun != null && bl_WeaponSkins.HasSkins(gun.GunID))
                    BroadcastSkin(gun.GunID, bl_WeaponSkins.GetEquippedIndex(gun.GunID));
            }
        }

        /// <summary>
        /// Envia a skin selecionada para todos os outros jogadores.
        /// </summary>
        public void BroadcastSkin(int gunID, int skinIndex)
        {
            if (photonView == null)
                return;

            // Cachear localmente
            _equippedSkins[gunID] = skinIndex;

            // RPC to outros jogadores
            photonView.RPC("RPCApplySkin", RpcTarget.Others, gunID, skinIndex);
        }

        /// <summary>
        /// Reaplica todas as skins em todos os bl_WeaponSkinApplier do jogador.
        /// Chamado quando as armas são instanciadas ou referências mudam.
        /// </summary>
        public void RefreshAll()
        {
            if (_refs == null)
                return;

            // Passing true includes inactive children, so holstered weapons are refreshed too.
            foreach (var applier in GetComponentsInChildren<bl_WeaponSkinApplier>(true))
            {
                applier.ApplySelected();
            }
        }

        /// <summary>
        /// Aplica a skin localmente (para player atual, antes de broadcast).
        /// </summary>
        public void ApplySkinLocal(int gunID, int skinIndex)
        {
            _equippedSkins[gunID] = skinIndex;

            var db = bl_WeaponSkinDatabase.Instance;
            if (db == null)
                return;

            var skin = db.GetSkinByIndex(gunID, skinIndex);
            if (skin == null)
                return;

            // Aplicar no FPV
            foreach (var applier in GetComponentsInChildren<bl_WeaponSkinApplier>(true))
            {
                var gun = applier.GetComponent<bl_Gun>();
                if (gun != null && gun.GunID == gunID)
                {
                    applier.ApplyCamo(skin.Camo);
                }
            }

            // Aplicar na TP (via network gun)
            ApplySkinOnNetworkGun(gunID, skin);
        }

        /// <summary>
        /// RPC chamado em outros jogadores para aplicar skin.
        /// </summary>
        [PunRPC]
        private void RPCApplySkin(int gunID, int skinIndex)
        {
            // The value is cached before the lookups, so the cache keeps what was received even if
            // the skin cannot be resolved.
            _equippedSkins[gunID] = skinIndex;

            var db = bl_WeaponSkinDatabase.Instance;
            if (db == null)
                return;

            // The received index is clamped against this client's database. If the sender has more
            // skins for the gun, the last available skin is shown.
            var skin = db.GetSkinByIndex(gunID, skinIndex);
            if (skin == null)
                return;

            // Aplicar no network gun (TP)
            ApplySkinOnNetworkGun(gunID, skin);
        }

        /// <summary>
        /// Quando um novo jogador entra na sala, enviamos nossas skins atuais.
        /// </summary>
        private void OnNewPlayerEntered(Player newPlayer)
        {
            // Only the owner replays. Otherwise every client's copy of this player would send
            // duplicate RPCs.
            if (!photonView.IsMine)
                return;

            if (newPlayer == null)
                return;

            // Reenviar todas as skins deste jogador
            foreach (var kvp in _equippedSkins)
            {
                // One RPC per cached gun goes to the new player alone.
                photonView.RPC("RPCApplySkin", newPlayer, kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Aplica skin no bl_NetworkGun (instância espelho para outros jogadores).
        /// Usa CamoThirdPerson se disponível, senão usa Camo.
        /// </summary>
        private void ApplySkinOnNetworkGun(int gunID, bl_WeaponSkin skin)
        {
            // Without bl_PlayerReferences on this object, no third-person skin is applied.
            if (_refs == null)
                return;

            var netGuns = GetComponentsInChildren<bl_NetworkGun>(true);
            foreach (var netGun in netGuns)
            {
                if (netGun.LocalGun != null && netGun.LocalGun.GunID == gunID)
                {
                    bl_WeaponSkins.ApplyToNetworkGun(netGun, skin.CamoThirdPerson != null ? skin.CamoThirdPerson : skin.Camo);
                    return; // Aplicar apenas no primeiro encontrado
                }
            }
        }
    }
}
