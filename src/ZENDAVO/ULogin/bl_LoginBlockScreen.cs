/*
 * Counts down to a time stored encrypted in PlayerPrefs, keeping the continue button disabled
 * until then. With no stored value, or one second or less left, the button is enabled at once.
 * Otherwise Tick runs each second, updates the label, and at zero deletes the key and re-enables
 * continue and guest play.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.ULogin
{
    public class bl_LoginBlockScreen : MonoBehaviour
    {
        public TextMeshProUGUI countText;
        public Button continueButton;

        private double remainingSeconds = 60.0;

        private void OnEnable()
        {
            continueButton.interactable = false;
            Init();
        }
        void Init()
        {
            string time = PlayerPrefs.GetString(bl_DataBaseUtils.Encrypt("ulsp.ll.time"), string.Empty);
            if (string.IsNullOrEmpty(time))
            {
                continueButton.interactable = true;
                return;
            }

            time = bl_DataBaseUtils.Decrypt(time);
            var enUS = new CultureInfo("en-US");
            // The stored text is parsed with en-US rules whatever the device culture.
            var parsedDate = DateTime.Parse(time, enUS).ToUniversalTime();
            remainingSeconds = (parsedDate - DateTime.Now.ToUniversalTime()).TotalSeconds;
            if (remainingSeconds > 1)
            {
                // A zero delay runs the first Tick and label update at once.
                InvokeRepeating(nameof(Tick), 0, 1);
            }
            else
            {
                continueButton.interactable = true;
            }
        }

        void Tick()
        {
            remainingSeconds--;
            var time = TimeSpan.FromSeconds(remainingSeconds);
            // For example, 90.4 seconds left becomes 89.4 after the decrement and shows as
            // 01m:29s.
            string str = string.Format("{0:D2}m:{1:D2}s", 
                (int)time.TotalMinutes, time.Seconds);
            countText.text = str;
            if((int)time.TotalMinutes <= 0 && time.Seconds <= 0)
            {
                CancelInvoke();
                PlayerPrefs.DeleteKey(bl_DataBaseUtils.Encrypt("ulsp.ll.time"));
                continueButton.interactable = true;
                bl_ULoginUIBase.Instance.SetPlayAsGuestButtonActive(true);
            }
        }
    }
}
