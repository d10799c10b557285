/*
 * Configures a menu header from a window's HeaderToShow flags. The Empty flag hides the whole
 * header; otherwise the title, game title and back button are each shown or hidden on their own.
 */
using UnityEngine;

namespace ZENDAVO.ULogin.UI
{
    public class bl_HeaderUI : MonoBehaviour
    {
        [SerializeField] private GameObject content;
        [SerializeField] private TMPro.TextMeshProUGUI title;
        [SerializeField] private TMPro.TextMeshProUGUI gameTitle;
        [SerializeField] private UnityEngine.UI.Button backButton;

        public void SetupFor(bl_ULoginUIBase.MenuWindow window)
        {
            // Returning early here leaves the title, game title and back button as an earlier call
            // set them.
            if (bl_DataBaseUtils.IsEnumFlagPresent(window.HeaderToShow, bl_ULoginUIBase.MenuWindow.HeaderParts.Empty))
            {
                content.SetActive(false);
                return;
            }
            else
            {
                content.SetActive(true);
            }

            if (title != null)
            {
                // An empty DisplayName keeps the previous window's text rather than clearing it.
                if (!string.IsNullOrEmpty(window.DisplayName))
                {
                    title.text = window.DisplayName.ToUpper();
                }
                title.gameObject.SetActive(bl_DataBaseUtils.IsEnumFlagPresent(window.HeaderToShow, bl_ULoginUIBase.MenuWindow.HeaderParts.Title));
            }

            if(gameTitle != null)
            {
                gameTitle.gameObject.SetActive(bl_DataBaseUtils.IsEnumFlagPresent(window.HeaderToShow, bl_ULoginUIBase.MenuWindow.HeaderParts.GameTitle));
            }

            // Only listeners assigned in the inspector count here, so an onBack with only runtime
            // listeners gets no back button.
            if(window.onBack.GetPersistentEventCount() > 0)
            {
                // Clearing first stops handlers from earlier calls stacking, so a click invokes
                // only this window's onBack.
                backButton.onClick.RemoveAllListeners();
                backButton.onClick.AddListener(() => {
                    window.onBack?.Invoke();
                });
                backButton.gameObject.SetActive(true);
            }
            else
            {
                backButton.gameObject.SetActive(false);
            }
        }
    }
}
