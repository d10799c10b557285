using UnityEngine;

namespace ArcticCombat.WeaponSkins
{
    /// <summary>
    /// ScriptableObject para definir skins de camuflagem para armas.
    /// Cada instância representa uma skin (nome, preview, material).
    /// </summary>
    [CreateAssetMenu(fileName = "NewWeaponSkin", menuName = "Arctic Combat/Weapon Skin", order = 1)]
    public class bl_WeaponSkin : ScriptableObject
    {
        /// <summary>
        /// Must equal the weapon's bl_Gun.GunID. The database groups skins by this value, so a skin
        /// with a mismatched ID never appears in any weapon's list.
        /// </summary>
        [Header("Identification")]
        [Tooltip("ID da arma no GameData (bl_Gun.GunID)")]
        public int GunID;

        [Tooltip("Nome interno da skin, ex: AK47_SH_Alien")]
        public string SkinName;

        [Tooltip("Nome legível para exibição na UI, ex: Alien")]
        public string DisplayName;

        [Header("Materials")]
        [Tooltip("Material aplicado na visão de primeira pessoa (FPV)")]
        public Material Camo;

        [Tooltip("Material aplicado na visão de terceira pessoa (TP)")]
        public Material CamoThirdPerson;

        [Header("UI")]
        [Tooltip("Ícone da skin para exibição em menus")]
        public Sprite Icon;

        [Header("Settings")]
        [Tooltip("Se verdadeiro, esta é a skin padrão da arma")]
        public bool IsDefault;

        /// <summary>
        /// Retorna o material apropriado com base na visão (FPV/TP).
        /// Se CamoThirdPerson não estiver definido, usa Camo como fallback.
        /// </summary>
        public Material GetMaterial(bool thirdPerson = false)
        {
            // If CamoThirdPerson is unset, third-person view falls back to Camo, so one material
            // is enough for both views.
            if (thirdPerson && CamoThirdPerson != null)
                return CamoThirdPerson;
            return Camo;
        }

        public override string ToString()
        {
            return $"[bl_WeaponSkin] GunID={GunID} Name={SkinName} Display={DisplayName} IsDefault={IsDefault}";
        }
    }
}
