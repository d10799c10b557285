/*
 * Drives one button in the kill-streak ability list. Set stores the ability, labels the key bound
 * to its slot and shows its icon, then leaves the entry dimmed. Active and Disable switch between
 * the lit and dimmed looks. ExecuteThis asks the kill-streak handler to consume the stored ability
 * only when the handler reports it available.
 */
using ZENDAVO.Runtime.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addon.KillStreak
{
    public class bl_AbilityUIBinding : MonoBehaviour
    {
        [Header("REFERENCES")]
        public TextMeshProUGUI keyText;
        public Image iconImage;
        public GameObject keyUI;
        public GameObject availableUI;
        public CanvasGroup canvasGroup;

        private bl_KillstreakAbilityInfo cached;

        public void Set(bl_KillstreakAbilityInfo info, int index)
		{
            cached = info;
            if (keyText != null)
            {
                // Slots are zero-based, so index 0 reads the button named "KillStreak 1".
                string inputName = bl_Input.GetButtonName($"KillStreak {index + 1}");
                keyText.text = ReviseInputName(inputName);
            }
            if(iconImage != null)
			{
                iconImage.sprite = info?.Icon;
                iconImage.preserveAspect = true;
                // The icon stays hidden when the ability has no sprite or info is null.
                iconImage.enabled = (iconImage.sprite != null);
            }
            Disable();
        }

        public void Active()
        {
            if(canvasGroup != null)
			{
                canvasGroup.alpha = 1;
			}
            if (keyUI != null)
            {
                keyUI.SetActive(true);
            }
            if (availableUI != null)
            {
                availableUI.SetActive(true);
            }
            if (iconImage != null && iconImage.sprite != null)
            {
                iconImage.enabled = true;
            }
        }

        public void Disable()
        {
            if (canvasGroup != null)
            {
                // Unavailable abilities stay visible but faded to 40% opacity.
                canvasGroup.alpha = 0.4f;
            }
            if (keyUI != null)
            {
                keyUI.SetActive(false);
            }
            if (availableUI != null)
            {
                availableUI.SetActive(false);
            }
            if(iconImage != null)
			{
                iconImage.enabled = (iconImage.sprite != null);
            }
        }

        private string ReviseInputName(string inputName)
        {
            // Strips "Alpha" and shortens "Keypad" to "K", so "Alpha3" shows as "3" and "Keypad5"
            // as "K5"; a null or empty name gives an empty label.
            if (string.IsNullOrEmpty(inputName)) { return ""; }

            inputName = inputName.Replace("Alpha", "");
            inputName = inputName.Replace("Keypad", "K");

            return inputName;
        }

        public void ExecuteThis()
		{
            if(!bl_KillStreakHandler.Instance.IsAbilityAvailable(cached)) { return; }

            bl_KillStreakHandler.Instance.ConsumeAbility(cached);
        }
    }
}
