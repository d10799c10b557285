using System;
using System.Globalization;
using System.Reflection;
using StandIn;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZENDAVO.ULogin;
using ZENDAVO.ULogin.UI;
using HeaderParts = ZENDAVO.ULogin.bl_ULoginUIBase.MenuWindow.HeaderParts;

namespace Game.Tests.Accounts
{
    /// <summary>The login screen's widgets, with their objects made as the login scene holds them.</summary>
    public class LoginWidgetTests : EngineTest
    {
        public LoginWidgetTests() { Boot("Login"); }

        static Button ButtonCalling(string name, UnityEngine.Events.UnityAction call)
        {
            var b = Ui<Button>(name);
            UnityEventTools.AddPersistentListener(b.onClick, call);
            return b;
        }

        [Fact]
        public void PasswordButtonShowsAndHidesThePassword()
        {
            var field = Ui<TMP_InputField>("Password");
            field.textComponent = Ui<TextMeshProUGUI>("Text", field.transform);
            field.contentType = TMP_InputField.ContentType.Password;
            field.text = "secret";
            var widget = field.gameObject.AddComponent<bl_PasswordField>();
            widget.iconImg = Ui<Image>("Eye", field.transform);
            widget.HideIcon = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            widget.VisibleIcon = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            widget.inputField = field;
            var eye = ButtonCalling("EyeButton", widget.Switch);
            Assert.Equal("******", field.textComponent.text);

            Assert.True(UiInput.Click(eye.gameObject));
            Assert.Equal(TMP_InputField.ContentType.Standard, field.contentType);
            Assert.Equal("secret", field.textComponent.text);
            Assert.Same(widget.VisibleIcon, widget.iconImg.sprite);

            UiInput.Click(eye.gameObject);
            Assert.Equal(TMP_InputField.ContentType.Password, field.contentType);
            Assert.Equal("******", field.textComponent.text);
            Assert.Same(widget.HideIcon, widget.iconImg.sprite);
        }

        /// <summary>Writes the lock-out end as the login does: key and value encrypted, the date in en-US form.
        /// The end is a whole second, so the first tick shows one second less than the whole seconds left.</summary>
        static void LockFor(int seconds)
        {
            if (DateTime.Now.Millisecond > 500) System.Threading.Thread.Sleep(1010 - DateTime.Now.Millisecond);
            var now = DateTime.Now;
            var end = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond)).AddSeconds(seconds + 1);
            PlayerPrefs.SetString(bl_DataBaseUtils.Encrypt("ulsp.ll.time"), bl_DataBaseUtils.Encrypt(end.ToString(new CultureInfo("en-US"))));
        }

        static bl_LoginBlockScreen BlockScreen(out Button guest)
        {
            var ui = Ui<bl_ULoginUIBase>("LoginUI");
            guest = Ui<Button>("PlayAsGuest", ui.transform);
            guest.gameObject.SetActive(false);
            ui.playAsGuestButton = guest;
            var window = new GameObject("BlockWindow", typeof(RectTransform));
            window.SetActive(false);
            window.transform.SetParent(ui.transform, false);
            var screen = window.AddComponent<bl_LoginBlockScreen>();
            screen.countText = Ui<TextMeshProUGUI>("Count", window.transform);
            screen.continueButton = Ui<Button>("Continue", window.transform);
            return screen;
        }

        [Fact]
        public void LockOutCountsDownThenLetsTheUserContinue()
        {
            var key = bl_DataBaseUtils.Encrypt("ulsp.ll.time");
            LockFor(90);
            var screen = BlockScreen(out var guest);
            screen.gameObject.SetActive(true);
            Assert.False(screen.continueButton.interactable);
            Frames(1);
            Assert.Equal("01m:29s", screen.countText.text);
            Assert.True(EngineLoop.RunUntil(() => screen.countText.text == "01m:28s", 70));
            Assert.True(EngineLoop.RunUntil(() => screen.continueButton.interactable, 90 * 60));
            Assert.Equal("00m:00s", screen.countText.text);
            Assert.False(PlayerPrefs.HasKey(key));
            Assert.True(guest.gameObject.activeSelf);

            // With no lock-out stored the button is on at once.
            screen.gameObject.SetActive(false);
            screen.gameObject.SetActive(true);
            Assert.True(screen.continueButton.interactable);
        }

        [Fact]
        public void LockOutOfMoreThanAnHourKeepsCountingPastTheHour()
        {
            LockFor(3630);
            var screen = BlockScreen(out var guest);
            screen.gameObject.SetActive(true);
            Frames(1);
            Assert.Equal("60m:29s", screen.countText.text);
            Assert.True(EngineLoop.RunUntil(() => screen.countText.text == "59m:59s", 31 * 60 + 30));
            Frames(2);
            Assert.False(screen.continueButton.interactable);
            Assert.False(guest.gameObject.activeSelf);
            Assert.True(PlayerPrefs.HasKey(bl_DataBaseUtils.Encrypt("ulsp.ll.time")));
        }

        [Fact]
        public void HeaderFollowsTheWindowFlagsAndBackAction()
        {
            var header = Ui<bl_HeaderUI>("Header");
            var content = new GameObject("Content", typeof(RectTransform));
            content.transform.SetParent(header.transform, false);
            var title = Ui<TextMeshProUGUI>("Title", content.transform);
            var gameTitle = Ui<TextMeshProUGUI>("GameTitle", content.transform);
            var back = Ui<Button>("Back", content.transform);
            Set(header, "content", content);
            Set(header, "title", title);
            Set(header, "gameTitle", gameTitle);
            Set(header, "backButton", back);

            int signInBacks = 0, registerBacks = 0;
            var signIn = new bl_ULoginUIBase.MenuWindow { DisplayName = "Sign in", HeaderToShow = HeaderParts.Title };
            UnityEventTools.AddPersistentListener(signIn.onBack, () => signInBacks++);
            var register = new bl_ULoginUIBase.MenuWindow { DisplayName = "Register", HeaderToShow = HeaderParts.Title | HeaderParts.GameTitle };
            UnityEventTools.AddPersistentListener(register.onBack, () => registerBacks++);

            header.SetupFor(signIn);
            Assert.True(content.activeSelf);
            Assert.Equal("SIGN IN", title.text);
            Assert.True(title.gameObject.activeSelf);
            Assert.False(gameTitle.gameObject.activeSelf);
            Assert.True(back.gameObject.activeSelf);

            header.SetupFor(register);
            Assert.True(gameTitle.gameObject.activeSelf);
            UiInput.Click(back.gameObject);
            Assert.Equal((0, 1), (signInBacks, registerBacks));

            // Only listeners set in the scene show the back button; an Empty header hides it all.
            var menu = new bl_ULoginUIBase.MenuWindow { HeaderToShow = HeaderParts.GameTitle };
            menu.onBack.AddListener(() => signInBacks++);
            header.SetupFor(menu);
            Assert.Equal("REGISTER", title.text);
            Assert.False(title.gameObject.activeSelf);
            Assert.False(back.gameObject.activeSelf);
            header.SetupFor(new bl_ULoginUIBase.MenuWindow { HeaderToShow = HeaderParts.Empty | HeaderParts.Title });
            Assert.False(content.activeSelf);
        }

        [Fact]
        public void RegisterMessageFollowsTheEmailVerificationSetting()
        {
            var go = new GameObject("SucceedRegister", typeof(RectTransform));
            go.SetActive(false);
            var window = go.AddComponent<bl_SucceedRegisterWindow>();
            window.emailVerificationMessage = "Check your email to verify the account.";
            window.allSetMessage = "All set, you can sign in.";
            window.indicationText = Ui<TextMeshProUGUI>("Indication", go.transform);

            go.SetActive(true);
            Assert.Equal("All set, you can sign in.", window.indicationText.text);
            go.SetActive(false);
            bl_LoginProDataBase.Instance.RequiredEmailVerification = true;
            go.SetActive(true);
            Assert.Equal("Check your email to verify the account.", window.indicationText.text);
        }

        [Fact]
        public void AuthButtonRequestsItsService()
        {
            var auth = Ui<bl_AuthButton>("GoogleSignIn");
            auth.authenticationType = AuthenticationType.Google;
            var button = ButtonCalling("GoogleButton", auth.Auth);
            AuthenticationType? requested = null;
            bl_LoginPro.onRequestAuth = t => requested = t;
            try
            {
                UiInput.Click(button.gameObject);
                Assert.Equal(AuthenticationType.Google, requested);
            }
            finally { bl_LoginPro.onRequestAuth = null; }
        }
    }
}
