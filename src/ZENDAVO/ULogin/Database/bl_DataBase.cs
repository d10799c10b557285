using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The signed-in user and the calls that keep the account's data on the server.
/// Made by the sign-in and kept across scenes; without a sign-in there is no instance.
/// </summary>
public class bl_DataBase : MonoBehaviour
{
    public LoginUserInfo LocalUser { get; private set; }
    /// <summary>Raised when the user's data came from the server (sign-in, coin changes).</summary>
    public static Action<LoginUserInfo> OnUpdateData;

    private string userToken = string.Empty;
    private bl_ULoginWebRequest webRequest;
    private List<Action> metaDataWaiting;

    private static bl_DataBase _instance;
    public static bl_DataBase Instance
    {
        get
        {
            if (_instance == null) { _instance = FindObjectOfType<bl_DataBase>(); }
            return _instance;
        }
    }

    public static bool IsUserLogged => Instance != null && Instance.LocalUser != null;

    private bl_ULoginWebRequest WebRequest
    {
        get
        {
            if (webRequest == null) { webRequest = new bl_ULoginWebRequest(this); }
            return webRequest;
        }
    }

    /// <summary>
    /// Signs in with the login server; the first sign-in of a name creates the account. On success the
    /// account becomes the LocalUser. The callback gets the server's answer either way.
    /// </summary>
    public static IEnumerator SignIn(string userName, string password, Action<ULoginResult> callback)
    {
        var form = new WWWForm();
        bl_DataBaseUtils.AddSecureField(form, "name", userName);
        bl_DataBaseUtils.AddSecureField(form, "password", password);
        using (UnityWebRequest www = UnityWebRequest.Post(bl_LoginProDataBase.Instance.GetUrl(bl_LoginProDataBase.URLType.Login), form))
        {
            yield return www.SendWebRequest();
            var result = new ULoginResult(www);
            if (!result.isError)
            {
                var db = Instance;
                if (db == null)
                {
                    db = new GameObject("[DataBase]").AddComponent<bl_DataBase>();
                    DontDestroyOnLoad(db.gameObject);
                }
                db.userToken = JsonUtility.FromJson<SessionAnswer>(result.RawText).Token;
                db.LocalUser = JsonUtility.FromJson<LoginUserInfo>(result.RawText);
                // The LansaFen web parts (rank, ranked, badges) know the player by the web account id.
                PlayerPrefs.SetInt("lansafen_user_id", db.LocalUser.ID);
                // Photon (the lobby bar, rooms) knows the player by the account name.
                Photon.Pun.PhotonNetwork.NickName = db.LocalUser.LoginName;
                OnUpdateData?.Invoke(db.LocalUser);
            }
            else
            {
                result.PrintError();
            }
            callback?.Invoke(result);
        }
    }

    /// <summary>A start in which nobody has signed in yet forgets the id an earlier run's sign-in left.</summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void ForgetEarlierUser()
    {
        if (!IsUserLogged) PlayerPrefs.DeleteKey("lansafen_user_id");
    }

    [Serializable]
    private class SessionAnswer
    {
        public string Token;
    }

    public string GetUserToken()
    {
        return userToken;
    }

    public static bl_UserMetaData GetLocalUserMetaData()
    {
        return IsUserLogged ? Instance.LocalUser.metaData : null;
    }

    public static bool IsItemPurchased(int typeID, int itemID)
    {
        if (!IsUserLogged || Instance.LocalUser.ShopData == null || Instance.LocalUser.ShopData.ShopPurchases == null) return false;
        return Instance.LocalUser.ShopData.ShopPurchases.Exists(x => x.TypeID == typeID && x.ID == itemID);
    }

    /// <summary>
    /// Uploads the user's metadata. The callback runs when the server has answered, also on errors.
    /// </summary>
    public void SaveUserMetaData(Action callback)
    {
        if (!IsUserLogged)
        {
            Debug.LogWarning("Can't save the metadata: no user is signed in.");
            callback?.Invoke();
            return;
        }
        // One save at a time, so that the server keeps the latest data: a save asked for meanwhile sends the data as it is then.
        if (metaDataWaiting != null)
        {
            metaDataWaiting.Add(callback);
            return;
        }
        metaDataWaiting = new List<Action>();
        var form = AccountForm(1);
        bl_DataBaseUtils.AddSecureField(form, "data", JsonUtility.ToJson(LocalUser.metaData));
        WebRequest.POST(bl_LoginProDataBase.Instance.GetUrl(bl_LoginProDataBase.URLType.Account), form, (result) =>
        {
            var waiting = metaDataWaiting;
            metaDataWaiting = null;
            if (result.isError) result.PrintError();
            callback?.Invoke();
            if (waiting.Count > 0) SaveUserMetaData(() => waiting.ForEach(x => x?.Invoke()));
        });
    }

    /// <summary>
    /// Adds or subtracts coins of one type on the server, then in the user's balances. The callback
    /// runs only when the server made the change.
    /// </summary>
    public void UpdateUserCoins(int amount, int coinID, ULoginCoinsOp operation, Action callback)
    {
        if (!IsUserLogged)
        {
            Debug.LogWarning("Can't change coins: no user is signed in.");
            return;
        }
        var form = AccountForm(2);
        bl_DataBaseUtils.AddSecureField(form, "coins", amount);
        bl_DataBaseUtils.AddSecureField(form, "coinid", coinID);
        bl_DataBaseUtils.AddSecureField(form, "op", (int)operation);
        WebRequest.POST(bl_LoginProDataBase.Instance.GetUrl(bl_LoginProDataBase.URLType.Account), form, (result) =>
        {
            if (result.isError)
            {
                result.PrintError();
                return;
            }
            // The change is applied here once made, so answers coming back in any order add up.
            LocalUser.Coins[coinID] += operation == ULoginCoinsOp.Add ? amount : -amount;
            OnUpdateData?.Invoke(LocalUser);
            callback?.Invoke();
        });
    }

    public void SubtractCoins(int amount, int coinID)
    {
        UpdateUserCoins(amount, coinID, ULoginCoinsOp.Subtract, null);
    }

    public void SaveNewCoins(int amount, int coinID)
    {
        UpdateUserCoins(amount, coinID, ULoginCoinsOp.Add, null);
    }

    /// <summary>
    /// A form for the account script: the user's session, id and the call type.
    /// </summary>
    private WWWForm AccountForm(int type)
    {
        var form = bl_DataBaseUtils.CreateWWWForm(FormHashParm.ID, true);
        bl_DataBaseUtils.AddSecureField(form, "id", LocalUser.ID);
        bl_DataBaseUtils.AddSecureField(form, "type", type);
        return form;
    }
}
