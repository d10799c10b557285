/*
 * Runs the account flow from end to end against the backend that the constructor starts. It signs
 * in as the host, saves meta data and changes coins through bl_DataBase, then restarts and signs
 * in again, and the stored coins, meta data and ID must come back. SignIn runs the sign-in
 * coroutine to its end and returns what its callback received, or null if the callback was not
 * called. Each step waits for the previous one to settle, through EngineLoop.RunUntil or Until,
 * before it starts the next.
 */
using StandIn;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests.Accounts
{
    public class AccountTests : EngineTest
    {
        public AccountTests() { StartBackend(); }

        static ULoginResult SignIn(string name, string password)
        {
            ULoginResult result = null;
            RunCoroutine(bl_DataBase.SignIn(name, password, r => result = r));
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
            Until(() => UnityWebRequest.InFlight == 0);
            db.LocalUser.metaData.rawData.Score = 1;
            db.SaveUserMetaData(null);
            db.LocalUser.metaData.rawData.Score = 2;
            db.SaveUserMetaData(() => saved = false);
            // Two saves were asked for, but only one request is out, which shows the second waits
            // for the first to finish.
            Assert.Equal(1, UnityWebRequest.InFlight);
            Until(() => !saved);
            Assert.Contains("\"Score\":2,", Stored("alice").MetaData);
            db.SubtractCoins(120, 0);
            // One change at a time: the answers of two at once can come back in either order.
            Assert.True(EngineLoop.RunUntil(() => db.LocalUser.Coins[0] == 380, 1000, 5));
            db.SaveNewCoins(7, 1);
            Assert.True(EngineLoop.RunUntil(() => db.LocalUser.Coins[0] == 380 && db.LocalUser.Coins[1] == 7, 4000, 5));

            // After the restart IsUserLogged must be false, so the coins and ID checked below can
            // only come from the new sign-in answer.
            Restart();
            Boot("MainMenu");
            Assert.False(bl_DataBase.IsUserLogged);
            var answer = SignIn("alice", "secret");
            Assert.Equal(200, answer.HTTPCode);
            Assert.Contains("\"metaData\":{\"rawData\":{", answer.RawText);
            Assert.Equal(new[] { 380, 7 }, bl_DataBase.Instance.LocalUser.Coins);
            Assert.Equal(Stored("alice").ID, bl_DataBase.Instance.LocalUser.ID);
        }
    }
}
