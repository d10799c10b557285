using UnityEngine;
using System.Collections.Generic;

namespace ArcticCombat.WeaponSkins
{
    /// <summary>
    /// Singleton component que fornece interface para seleção de skins.
    /// Utilizado pela UI de seleção de armas.
    /// </summary>
    [DisallowMultipleComponent]
    public class bl_WeaponSkinSelector : MonoBehaviour
    {
        public static bl_WeaponSkinSelector Instance { get; private set; }

        private void Awake()
        {
            // A duplicate destroys its whole GameObject, not just this component.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        /// <summary>
        /// Clearing the instance lets a selector created later register itself.
        /// </summary>
        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        /// <summary>
        /// Seleciona uma skin pelo índice e aplica à arma atual do jogador local.
        /// </summary>
        /// <param name="gunID">ID da arma</param>
        /// <param name="skinIndex">Índice na lista de skins da arma</param>
        public void SelectSkin(int gunID, int skinIndex)
        {
            // Salvar escolha
            bl_WeaponSkins.SetEquippedIndex(gunID, skinIndex);

            // Procurar aplicador de skin na arma do jogador atual
            var gunManager = FindObjectOfType<bl_GunManager>();
            // The choice has already been saved, so it persists even when no bl_GunManager exists
            // in the scene.
            if (gunManager == null)
                return;

            // Aplicar skin na primeira arma do jogador com este ID
            foreach (var gun in gunManager.AllGuns)
            {
                // Only the first gun with this ID is updated. Its applier saves the index again
                // and broadcasts it.
                if (gun != null && gun.GunID == gunID)
                {
                    var applier = gun.GetComponent<bl_WeaponSkinApplier>();
                    if (applier != null)
                    {
                        applier.SelectSkinByIndex(skinIndex);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Retorna todas as skins disponíveis para a arma atual do jogador.
        /// </summary>
        public List<bl_WeaponSkin> GetSkinsForCurrentGun()
        {
            var gunManager = FindObjectOfType<bl_GunManager>();
            if (gunManager == null)
                return new List<bl_WeaponSkin>();

            var currentGun = gunManager.CurrentGun;
            if (currentGun == null)
                return new List<bl_WeaponSkin>();

            var db = bl_WeaponSkinDatabase.Instance;
            if (db == null)
                return new List<bl_WeaponSkin>();

            return db.GetSkinsForGun(currentGun.GunID);
        }

        /// <summary>
        /// Retorna todas as skins disponíveis para uma arma específica.
        /// </summary>
        public List<bl_WeaponSkin> GetSkinsForGun(int gunID)
        {
            var db = bl_WeaponSkinDatabase.Instance;
            if (db == null)
                return new List<bl_WeaponSkin>();

            return db.GetSkinsForGun(gunID);
        }

        /// <summary>
        /// Retorna o índice da skin atualmente equipada para uma arma.
        /// </summary>
        public int GetCurrentSkinIndex(int gunID)
        {
            // This reads PlayerPrefs, so it returns the default skin's index when nothing is saved
            // and may exceed the current skin count.
            return bl_WeaponSkins.GetEquippedIndex(gunID);
        }

        /// <summary>
        /// Cicla para a próxima skin na lista para a arma especificada.
        /// </summary>
        public void CycleNextSkin(int gunID)
        {
            var db = bl_WeaponSkinDatabase.Instance;
            if (db == null)
                return;

            int skinCount = db.GetSkinCount(gunID);
            // With zero or one skin there is nothing to cycle to, and nothing is saved.
            if (skinCount <= 1)
                return;

            int currentIndex = GetCurrentSkinIndex(gunID);
            // Example: with 3 skins, index 2 gives (2+1)%3 = 0, wrapping to the first skin.
            int nextIndex = (currentIndex + 1) % skinCount;

            SelectSkin(gunID, nextIndex);
        }

        /// <summary>
        /// Cicla para a skin anterior na lista para a arma especificada.
        /// </summary>
        public void CyclePrevSkin(int gunID)
        {
            var db = bl_WeaponSkinDatabase.Instance;
            if (db == null)
                return;

            int skinCount = db.GetSkinCount(gunID);
            if (skinCount <= 1)
                return;

            int currentIndex = GetCurrentSkinIndex(gunID);
            // C# % keeps the sign of the dividend, so skinCount is added first. Index 0 with 3
            // skins gives (0-1+3)%3 = 2.
            int prevIndex = (currentIndex - 1 + skinCount) % skinCount;

            SelectSkin(gunID, prevIndex);
        }
    }
}
