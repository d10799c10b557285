using System;
using System.Globalization;
using SignInServices;
using TMPro;
using UnityEngine;

namespace ZENDAVO.ULogin
{
    /// <summary>
    /// The login screen's controller.
    /// </summary>
    public class bl_LoginPro : bl_LoginProBase
    {
        /// <summary>
        /// Raised by a third-party sign-in button with the service it stands for.
        /// </summary>
        public static Action<AuthenticationType> onRequestAuth;

        [SerializeField] private TMP_InputField userNameInput = null;
        [SerializeField] private TMP_InputField passwordInput = null;
        [SerializeField] private TextMeshProUGUI messageText = null;

        private int failedAttempts = 0;

        private void OnEnable()
        {
            onRequestAuth += OnRequestAuth;
        }

        private void OnDisable()
        {
            onRequestAuth -= OnRequestAuth;
        }

        private void Start()
        {
            // A lock-out saved by an earlier run holds until its end: the block screen counts down the rest.
            string time = PlayerPrefs.GetString(bl_DataBaseUtils.Encrypt("ulsp.ll.time"), string.Empty);
            if (string.IsNullOrEmpty(time) || DateTime.Parse(bl_DataBaseUtils.Decrypt(time), new CultureInfo("en-US")) <= DateTime.Now.AddSeconds(1)) return;
            bl_ULoginUIBase.Instance.SetPlayAsGuestButtonActive(false);
            bl_ULoginUIBase.Instance.ChangeWindow("block");
        }

        void OnRequestAuth(AuthenticationType authenticationType)
        {
            if (authenticationType == AuthenticationType.ULogin)
            {
                SignIn();
                return;
            }
            // Google and Facebook sign the user in through their own services.
            SignInService.SignIn(authenticationType.ToString(), SetMessage);
        }

        /// <summary>
        /// Signs in with the form's name and password; an empty one is refused before any request.
        /// </summary>
        public void SignIn()
        {
            string userName = userNameInput.text;
            string password = passwordInput.text;
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                SetMessage("Enter your user name and password.");
                return;
            }
            SetMessage(string.Empty);
            StartCoroutine(bl_DataBase.SignIn(userName, password, OnSignIn));
        }

        void OnSignIn(ULoginResult result)
        {
            if (!result.isError)
            {
                failedAttempts = 0;
                bl_UtilityHelper.LoadLevel(ULoginSettings.LobbyScene);
                return;
            }

            // The server's reason, e.g. a wrong password, else the network error.
            SetMessage(string.IsNullOrEmpty(result.RawText) ? result.Error : result.RawText);
            // Only the server's refusals count toward the lock-out, not a server out of reach.
            if (result.HTTPCode < 400 || result.HTTPCode >= 500) return;

            failedAttempts++;
            if (failedAttempts < ULoginSettings.MaxLoginAttempts) return;

            failedAttempts = 0;
            // The stored date keeps whole seconds, so one more keeps the lock-out its full length.
            var end = DateTime.Now.AddSeconds(ULoginSettings.LockOutSeconds + 1);
            PlayerPrefs.SetString(bl_DataBaseUtils.Encrypt("ulsp.ll.time"), bl_DataBaseUtils.Encrypt(end.ToString(new CultureInfo("en-US"))));
            bl_ULoginUIBase.Instance.SetPlayAsGuestButtonActive(false);
            bl_ULoginUIBase.Instance.ChangeWindow("block");
        }

        /// <summary>
        /// Goes to the lobby without an account.
        /// </summary>
        public void PlayAsGuest()
        {
            bl_UtilityHelper.LoadLevel(ULoginSettings.LobbyScene);
        }

        void SetMessage(string text)
        {
            messageText.text = text;
        }
    }
}
