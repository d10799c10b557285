/*
 * Drives the shipped login screen prefab through simulated clicks and typing, against a backend
 * the tests start. Each test gets a fresh instance from the constructor. The helpers resolve UI by
 * transform path under that instance, so a renamed child in the prefab breaks every test that uses
 * its path. The tests cover refusing empty fields without a request, a sign-in that loads the
 * lobby, lockout after repeated wrong passwords (including across a restart), the password eye
 * toggle, and header and back navigation between windows.
 */
using Microsoft.Extensions.DependencyInjection;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Accounts
{
    /// <summary>The login screen as the game ships it: the prefab Resources/Login/LoginScreen in the Login scene.</summary>
    public class LoginWidgetTests : EngineTest
    {
        /// <summary>
        /// Root transform of this test's own login screen instance; every path helper below
        /// searches under it.
        /// </summary>
        readonly Transform screen;

        public LoginWidgetTests()
        {
            // The backend has to be running before the scene boots, because sign-in requests go to
            // it.
            StartBackend();
            Boot("Login");
            screen = Object.Instantiate(Resources.Load<GameObject>("Login/LoginScreen")).transform;
            // One frame lets the fresh instance run its start-up code, so the first assertion sees
            // the initial window state.
            Frames(1);
        }

        /// <summary>
        /// Transform.Find returns null for a missing path, so a wrong path fails here with a null
        /// reference rather than with a clearer assertion.
        /// </summary>
        GameObject At(string path) { return screen.Find(path).gameObject; }
        string Text(string path) { return screen.Find(path).GetComponent<TextMeshProUGUI>().text; }
        /// <summary>
        /// UiInput.Click reports whether the click reached a handler; asserting it catches a button
        /// that is hidden or covered.
        /// </summary>
        void Click(string path) { Assert.True(UiInput.Click(At(path))); }
        void Type(string path, string text) { UiInput.Type(At(path), text); }

        [Fact]
        public void SignInLoadsTheLobbySignedInAndAnEmptyFieldIsRefusedBeforeAnyRequest()
        {
            Type("Windows/Login/Name", "alice");
            Click("Windows/Login/SignIn");
            // Only the name was typed, so the screen must refuse locally with this message.
            Assert.Equal("Enter your user name and password.", Text("Windows/Login/Message"));
            // Zero requests in flight proves the refusal happened before any network call.
            Assert.Equal(0, UnityWebRequest.InFlight);

            Type("Windows/Login/Password", "secret");
            Click("Windows/Login/SignIn");
            // Sign-in succeeds only by loading the MainMenu scene; the test polls the active scene
            // name until then.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 4000, 5));
            // The signed-in name is read from the local user record, so it proves the backend
            // answer was stored and not only that a scene changed.
            Assert.Equal("alice", bl_DataBase.Instance.LocalUser.LoginName);
        }

        /// <summary>Refuses the settings' number of sign-ins of alice; the last one locks the screen.</summary>
        void SignInWrongUntilLocked()
        {
            // The account exists with a different password, so every attempt fails with "wrong
            // password" and not with an unknown user.
            Backend.Services.GetRequiredService<Store>().Create("alice", "secret");
            Type("Windows/Login/Name", "alice");
            Type("Windows/Login/Password", "wrong");
            // The number of attempts comes from the settings asset, so the helper follows any
            // change to MaxLoginAttempts.
            for (int i = 0; i < bl_LoginProDataBase.Instance.MaxLoginAttempts; i++)
            {
                // The login window must still be open before each attempt; it may only close after
                // the last one.
                Assert.True(At("Windows/Login").activeSelf);
                Click("Windows/Login/SignIn");
                Assert.True(EngineLoop.RunUntil(() => Text("Windows/Login/Message") == "wrong password", 4000, 5));
            }
            // After the final refusal the block window replaces the login window.
            Assert.True(At("Windows/Block").activeSelf && !At("Windows/Login").activeSelf);
            // Guest play is hidden for as long as the lock lasts.
            Assert.False(At("PlayAsGuest").activeSelf);
            // One more frame lets the block window start its countdown display before the callers
            // read it.
            Frames(1);
        }

        [Fact]
        public void WrongPasswordsLockTheScreenUntilTheCountdownEnds()
        {
            SignInWrongUntilLocked();
            Assert.Equal("TOO MANY ATTEMPTS", Text("Header/Content/Title"));
            // The regex accepts 28 or 29 seconds past one minute, which allows for the frames
            // spent between locking and reading the count.
            Assert.Matches("^01m:2[89]s$", Text("Windows/Block/Count"));
            var proceed = At("Windows/Block/Continue").GetComponent<Button>();
            Assert.False(proceed.interactable);
            // Continue stays disabled until the countdown ends; the bound of 91 * 60 is meant to
            // cover the whole count, which starts near 01m:29s.
            Assert.True(EngineLoop.RunUntil(() => proceed.interactable, 91 * 60));
            Assert.Equal("00m:00s", Text("Windows/Block/Count"));
            // The stored lock time is kept in PlayerPrefs under an encrypted key; once the count
            // ends that key must be gone, otherwise a restart would lock again.
            Assert.False(PlayerPrefs.HasKey(bl_DataBaseUtils.Encrypt("ulsp.ll.time")));
            Assert.True(At("PlayAsGuest").activeSelf);
            // Continue takes the player back to the login window.
            Click("Windows/Block/Continue");
            Assert.True(At("Windows/Login").activeSelf);
        }

        [Fact]
        public void PasswordEyeShowsAndHidesThePassword()
        {
            Type("Windows/Login/Password", "secret");
            var eye = At("Windows/Login/Password/Eye").GetComponent<Image>();
            // The password is masked with one asterisk per character, so "secret" shows as six.
            Assert.Equal("******", Text("Windows/Login/Password/Text"));
            Click("Windows/Login/Password/Eye");
            // The eye switches the text and its sprite together, so both are compared as one pair.
            Assert.Equal(("secret", "EyeVisible"), (Text("Windows/Login/Password/Text"), eye.sprite.name));
            Click("Windows/Login/Password/Eye");
            Assert.Equal(("******", "EyeHidden"), (Text("Windows/Login/Password/Text"), eye.sprite.name));
        }

        [Fact]
        public void HeaderFollowsTheWindowAndBackReturnsToThePreviousOne()
        {
            // In the sign-in window the header shows the game title and no back button.
            Assert.Equal("SIGN IN", Text("Header/Content/Title"));
            Assert.True(At("Header/Content/GameTitle").activeSelf);
            Assert.False(At("Header/Content/Back").activeSelf);
            Click("Windows/Login/Register");
            Assert.Equal("CREATE ACCOUNT", Text("Header/Content/Title"));
            Assert.False(At("Header/Content/GameTitle").activeSelf);
            // Back returns to the previous window and restores the sign-in header, with Back
            // hidden again.
            Click("Header/Content/Back");
            Assert.True(At("Windows/Login").activeSelf && !At("Windows/Register").activeSelf);
            Assert.Equal("SIGN IN", Text("Header/Content/Title"));
            Assert.False(At("Header/Content/Back").activeSelf);
        }

        [Fact]
        public void RegisterMessageFollowsTheEmailVerificationSetting()
        {
            Click("Windows/Login/Register");
            // The registration hint is read from the settings when the register window opens, so
            // changing the flag between two openings changes the text.
            Assert.StartsWith("All set", Text("Windows/Register/Indication"));
            Click("Header/Content/Back");
            bl_LoginProDataBase.Instance.RequiredEmailVerification = true;
            Click("Windows/Login/Register");
            Assert.Contains("check your email", Text("Windows/Register/Indication"));
        }

        [Fact]
        public void ARestartInsideTheLockOutOpensTheBlockScreenCountingDown()
        {
            SignInWrongUntilLocked();
            // Restart keeps PlayerPrefs, so the stored lock time is still there when the screen is
            // built again.
            Restart();
            Boot("Login");
            var again = Object.Instantiate(Resources.Load<GameObject>("Login/LoginScreen")).transform;
            // Two frames let the new instance read the stored lock and switch to the block window.
            Frames(2);
            Assert.True(again.Find("Windows/Block").gameObject.activeSelf && !again.Find("PlayAsGuest").gameObject.activeSelf);
            // The countdown continues from the stored time and does not start again from the full
            // duration.
            Assert.Matches("^01m:2[89]s$", again.Find("Windows/Block/Count").GetComponent<TextMeshProUGUI>().text);
        }
    }
}
