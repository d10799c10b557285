using TMPro;
using UnityEngine;

namespace ArcticCombat.WeaponSkins
{
    /// <summary>
    /// Mostra o nome da skin equipada da arma exibida na tela de seleção de armas (loadout), ao lado
    /// dos botões que ciclam as skins pelo bl_WeaponSkinSelector.
    /// </summary>
    public class bl_WeaponSkinNameUI : MonoBehaviour
    {
        public bl_Gun shownGun;
        public TextMeshProUGUI skinNameText;

        /// <summary>
        /// Polled every frame, so a skin picked by any button or by the weapon itself shows at once.
        /// </summary>
        private void Update()
        {
            var skin = bl_WeaponSkins.GetEquippedSkin(shownGun.GunID);
            skinNameText.text = skin != null ? skin.DisplayName : string.Empty;
        }
    }
}
