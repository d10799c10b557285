using System.Collections;
using Microsoft.Extensions.DependencyInjection;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests.Accounts
{
    public class AccountTests : EngineTest
    {
        public AccountTests() { StartBackend(); }

        Account Stored(string name) { return Backend.Services.GetRequiredService<Store>().Find(name); }

        static ULoginResult SignIn(string name, string password)
        {
            ULoginResult result = null;
            RunCoroutine(bl_DataBase.SignIn(name, password, r => result = r));
            return result;
        }

        static ULoginResult Post(WWWForm form)
        {
            ULoginResult result = null;
            IEnumerator Send()
            {
                using (var www = UnityWebRequest.Post(bl_LoginProDataBase.Instance.GetUrl(bl_LoginProDataBase.URLType.Account), form))
                {
                    yield return www.SendWebRequest();
                    result = new ULoginResult(www);
                }
            }
            RunCoroutine(Send());
            return result;
        }

        [Fact]
        public void HostSignInThenMetaDataAndCoinsComeBackOnTheNextSignIn()
        {
            Assert.True(HostSignIn.SignIn("alice", "secret"));
            Boot("MainMenu");
            var db = bl_DataBase.Instance;
            Assert.True(bl_DataBase.IsUserLogged);
            Assert.Equal("alice", db.LocalUser.LoginName);
            Assert.Equal(new[] { 0, 0 }, db.LocalUser.Coins);
            Assert.Equal("{}", Stored("alice").MetaData);

            bool saved = false, added = false;
            db.SaveUserMetaData(() => saved = true);
            db.UpdateUserCoins(500, 0, ULoginCoinsOp.Add, () => added = true);
            Assert.True(EngineLoop.RunUntil(() => saved && added, 4000, 5));
            Assert.Equal(500, db.LocalUser.Coins[0]);
            // Saves go one at a time, so the server keeps the data of the last one.
            Assert.True(EngineLoop.RunUntil(() => UnityWebRequest.InFlight == 0, 4000, 5));
            db.LocalUser.metaData.rawData.Score = 1;
            db.SaveUserMetaData(null);
            db.LocalUser.metaData.rawData.Score = 2;
            db.SaveUserMetaData(() => saved = false);
            Assert.Equal(1, UnityWebRequest.InFlight);
            Assert.True(EngineLoop.RunUntil(() => !saved, 4000, 5));
            Assert.Contains("\"Score\":2,", Stored("alice").MetaData);
            db.SubtractCoins(120, 0);
            // One change at a time: the answers of two at once can come back in either order.
            Assert.True(EngineLoop.RunUntil(() => db.LocalUser.Coins[0] == 380, 1000, 5));
            db.SaveNewCoins(7, 1);
            Assert.True(EngineLoop.RunUntil(() => db.LocalUser.Coins[0] == 380 && db.LocalUser.Coins[1] == 7, 4000, 5));

            Restart();
            Boot("MainMenu");
            Assert.False(bl_DataBase.IsUserLogged);
            var answer = SignIn("alice", "secret");
            Assert.Equal(200, answer.HTTPCode);
            Assert.Contains("\"metaData\":{\"rawData\":{", answer.RawText);
            Assert.Equal(new[] { 380, 7 }, bl_DataBase.Instance.LocalUser.Coins);
            Assert.Equal(Stored("alice").ID, bl_DataBase.Instance.LocalUser.ID);
        }

        [Fact]
        public void WrongOrMissingPasswordIsRefused()
        {
            Assert.True(HostSignIn.SignIn("alice", "secret"));
            Restart();
            Assert.False(HostSignIn.SignIn("alice", "Secret"));
            Assert.False(bl_DataBase.IsUserLogged);
            Boot("MainMenu");
            Assert.Equal(401, SignIn("alice", "wrong").HTTPCode);
            Assert.Equal(400, SignIn("bob", "").HTTPCode);
            Assert.Null(Stored("bob"));
            Assert.False(bl_DataBase.IsUserLogged);
        }

        [Fact]
        public void AccountCallsNeedTheSessionOfThatAccount()
        {
            Boot("MainMenu");
            SignIn("bob", "pw-bob");
            string bobToken = bl_DataBase.Instance.GetUserToken();
            int bobId = bl_DataBase.Instance.LocalUser.ID;
            SignIn("alice", "secret");
            int aliceId = bl_DataBase.Instance.LocalUser.ID;

            WWWForm Form(string token, int id)
            {
                var form = new WWWForm();
                form.AddField("hash", token);
                form.AddField("hashparm", "id");
                bl_DataBaseUtils.AddSecureField(form, "id", id);
                bl_DataBaseUtils.AddSecureField(form, "type", 2);
                bl_DataBaseUtils.AddSecureField(form, "coins", 50);
                bl_DataBaseUtils.AddSecureField(form, "coinid", 0);
                bl_DataBaseUtils.AddSecureField(form, "op", 0);
                return form;
            }
            Assert.Equal(401, Post(Form("not-a-token", aliceId)).HTTPCode);
            Assert.Equal(401, Post(Form(bobToken, aliceId)).HTTPCode);
            Assert.Equal(0, Stored("alice").Coins[0]);
            Assert.Equal(200, Post(Form(bobToken, bobId)).HTTPCode);
            Assert.Equal(50, Stored("bob").Coins[0]);

            // A new sign-in ends the session before it.
            SignIn("bob", "pw-bob");
            Assert.Equal(401, Post(Form(bobToken, bobId)).HTTPCode);
        }

        [Fact]
        public void CoinsNeverGoBelowZero()
        {
            Boot("MainMenu");
            SignIn("alice", "secret");
            var db = bl_DataBase.Instance;
            int updates = 0;
            bl_DataBase.OnUpdateData = u => updates++;
            bool done = false;
            db.UpdateUserCoins(10, 1, ULoginCoinsOp.Add, () => done = true);
            Assert.True(EngineLoop.RunUntil(() => done, 4000, 5));
            done = false;
            db.UpdateUserCoins(11, 1, ULoginCoinsOp.Subtract, () => done = true);
            Assert.True(EngineLoop.RunUntil(() => EngineLoop.Log.Exists(l => l.Contains("409 Conflict not enough coins")), 4000, 5));
            Frames(2);
            Assert.False(done);
            Assert.Equal(1, updates);
            Assert.Equal(10, db.LocalUser.Coins[1]);
            Assert.Equal(10, Stored("alice").Coins[1]);
            bl_DataBase.OnUpdateData = null;
        }
    }
}
