/*
 * Shows a message when the window is enabled. It shows the email-verification text if
 * ULoginSettings requires verification, and the all-set text otherwise.
 */
using UnityEngine;

namespace ZENDAVO.ULogin
{
    public class bl_SucceedRegisterWindow : bl_LoginProBase
    {
        [TextArea(2, 5)]
        public string emailVerificationMessage;
        [TextArea(2, 5)]
        public string allSetMessage;
        public TMPro.TextMeshProUGUI indicationText;

        private void OnEnable()
        {
            if (ULoginSettings.RequiredEmailVerification)
            {
                indicationText.text = emailVerificationMessage;
            }
            else
            {
                indicationText.text = allSetMessage;
            }
        }
    }
}
