using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.ULogin
{
    /// <summary>
    /// Controls the behaviour of a password field that could contains a button
    /// to show and hide the password value
    /// </summary>
    public class bl_PasswordField : MonoBehaviour
    {
        public TMP_InputField inputField;
        public Image iconImg;
        public Sprite HideIcon;
        public Sprite VisibleIcon;

        public void Switch()
        {
            bool isPassword = inputField.contentType == TMP_InputField.ContentType.Password;
            isPassword = !isPassword;
            inputField.contentType = (isPassword) ? TMP_InputField.ContentType.Password : TMP_InputField.ContentType.Standard;
            // Redraws the visible text so the new content type shows at once.
            inputField.ForceLabelUpdate();
            // HideIcon is shown while the value is masked.
            iconImg.sprite = (isPassword) ? HideIcon : VisibleIcon;
        }
    }
}
