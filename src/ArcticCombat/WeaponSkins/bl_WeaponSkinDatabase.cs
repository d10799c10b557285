using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ArcticCombat.WeaponSkins
{
    /// <summary>
    /// ScriptableObject que contém a lista global de todas as skins do jogo.
    /// Singleton para acesso via bl_WeaponSkins.
    /// Salvar em Assets/Resources/WeaponSkinDatabase.asset
    /// </summary>
    [CreateAssetMenu(fileName = "WeaponSkinDatabase", menuName = "Arctic Combat/Weapon Skin Database", order = 2)]
    public class bl_WeaponSkinDatabase : ScriptableObject
    {
        [Tooltip("Lista de todas as skins registradas no jogo.")]
        public List<bl_WeaponSkin> Skins = new List<bl_WeaponSkin>();

        /// <summary>
        /// This is cached after the first successful load. A failed load stays null and is retried
        /// and logged on every access.
        /// </summary>
        private static bl_WeaponSkinDatabase _instance;

        /// <summary>
        /// Acesso singleton à database.
        /// Carrega de Resources/WeaponSkinDatabase se ainda não foi carregado.
        /// </summary>
        public static bl_WeaponSkinDatabase Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The path is relative to a Resources folder, so the asset must be named
                    // WeaponSkinDatabase and sit directly inside one.
                    _instance = Resources.Load<bl_WeaponSkinDatabase>("WeaponSkinDatabase");
                    if (_instance == null)
                    {
                        Debug.LogError("[bl_WeaponSkinDatabase] Database não encontrado em Resources/WeaponSkinDatabase.asset");
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Retorna todas as skins registradas para um GunID específico.
        /// </summary>
        public List<bl_WeaponSkin> GetSkinsForGun(int gunID)
        {
            // A per-gun index is a position among this gun's skins in Skins order, with null
            // entries skipped. With Skins = [A gun 1, B gun 2, C gun 1], gun 1 gets A=0 and C=1.
            // Reordering the list shifts saved indices.
            return Skins.Where(s => s != null && s.GunID == gunID).ToList();
        }

        /// <summary>
        /// Retorna a skin pelo índice na lista de skins de uma arma específica.
        /// </summary>
        public bl_WeaponSkin GetSkinByIndex(int gunID, int index)
        {
            var gunSkins = GetSkinsForGun(gunID);
            if (gunSkins == null || gunSkins.Count == 0)
                return null;

            // Clamp index para válido
            index = Mathf.Clamp(index, 0, gunSkins.Count - 1);
            return gunSkins[index];
        }

        /// <summary>
        /// Retorna a skin pelo nome (exact match, case-insensitive).
        /// </summary>
        public bl_WeaponSkin GetSkin(int gunID, string skinName)
        {
            // If one gun has duplicate names, the first match in list order is returned.
            return Skins.FirstOrDefault(s => 
                s != null && 
                s.GunID == gunID && 
                string.Equals(s.SkinName, skinName, System.StringComparison.OrdinalIgnoreCase)
            );
        }

        /// <summary>
        /// Retorna a skin marcada como padrão (IsDefault) para uma arma.
        /// Se nenhuma for padrão, retorna a primeira disponível.
        /// </summary>
        public bl_WeaponSkin GetDefaultSkin(int gunID)
        {
            var gunSkins = GetSkinsForGun(gunID);
            if (gunSkins == null || gunSkins.Count == 0)
                return null;

            var defaultSkin = gunSkins.FirstOrDefault(s => s.IsDefault);
            // If several skins are marked IsDefault, the first in list order wins.
            return defaultSkin ?? gunSkins[0];
        }

        /// <summary>
        /// Retorna o índice de uma skin em suas skins da arma.
        /// Retorna 0 se não for encontrada.
        /// </summary>
        public int GetIndexOf(int gunID, bl_WeaponSkin skin)
        {
            if (skin == null)
                return 0;

            var gunSkins = GetSkinsForGun(gunID);
            int index = gunSkins.IndexOf(skin);
            // A miss maps to 0, the same as the first skin, so callers cannot tell the two apart.
            return index >= 0 ? index : 0;
        }

        /// <summary>
        /// Retorna a quantidade de skins disponíveis para uma arma.
        /// </summary>
        public int GetSkinCount(int gunID)
        {
            return GetSkinsForGun(gunID).Count;
        }
    }
}
