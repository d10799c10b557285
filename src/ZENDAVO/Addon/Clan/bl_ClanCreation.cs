using TMPro;
using UnityEngine;

namespace ZENDAVO.Addon.Clan
{
    /// <summary>
    /// The new-clan form: name, tag and emblem. Create buys the clan with the chosen coin type; the
    /// server takes the price from the account's coins and answers the price paid and the clan.
    /// </summary>
    public class bl_ClanCreation : bl_ClanBase
    {
        [SerializeField] private TMP_InputField nameInput = null;
        [SerializeField] private TMP_InputField tagInput = null;

        [Header("Emblem")]
        public int MarkLayer01 = 1;
        public int MarkLayer02 = 1;
        public int MarkLayer03 = 1;

        public void Create(int coinID)
        {
            if (!bl_DataBase.IsUserLogged)
            {
                Debug.LogWarning("Can't create a clan: no user is signed in.");
                return;
            }

            WWWForm form = new WWWForm();
            form.AddField("type", 2); // Type 2: Create Clan
            form.AddField("hash", bl_DataBase.Instance.GetUserToken());
            form.AddField("name", nameInput.text);
            form.AddField("tag", tagInput.text);
            form.AddField("coinID", coinID);
            form.AddField("mark1", MarkLayer01);
            form.AddField("mark2", MarkLayer02);
            form.AddField("mark3", MarkLayer03);

            // Sent from the database object, which outlives the purchase window that closes at once.
            new bl_ULoginWebRequest(bl_DataBase.Instance).POST(bl_LoginProDataBase.Instance.GetUrl(bl_LoginProDataBase.URLType.Clans), form, (result) =>
            {
                if (result.isError)
                {
                    result.PrintError();
                    return;
                }
                LoginUserInfo user = bl_DataBase.Instance.LocalUser;
                ClanCreated created = JsonUtility.FromJson<ClanCreated>(result.RawText);
                // The price is taken off here as bl_DataBase does with coin changes, so answers to
                // other coin changes in flight still add up.
                user.Coins[coinID] -= created.Paid;
                user.Clan = created.Clan;
                bl_ClanMarkManager.RegisterClanMark(user.Clan.ID, user.Clan.MarkLayer01, user.Clan.MarkLayer02, user.Clan.MarkLayer03);
                bl_DataBase.OnUpdateData?.Invoke(user);
            });
        }

        [System.Serializable]
        private class ClanCreated
        {
            public int Paid;
            public bl_ClanInfo Clan;
        }
    }
}
