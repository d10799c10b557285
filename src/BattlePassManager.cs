/*
 * Runs the battle pass screen. When the screen is enabled or the user data changes, CheckBP
 * fetches the season from the server, resets local progress on a new season, merges the stored
 * claim flags into the levels and calls BuildData to fill the reward and number panels. BPItemUI
 * claims go through UnlockBPLevel, which adds coins for coin packs or posts a purchase to the shop
 * endpoint for other items, then sets the claim flag in both the level list and the user's
 * SeasonData and saves the metadata.
 */
using Newtonsoft.Json;
using ZENDAVO.ULogin;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Linq;
using System;
using TMPro;
using UnityEngine.EventSystems;

public class BattlePassManager : bl_LoginProBase
{
    public GameObject RewardTemplate;
    public Transform RewardPanel;
    public GameObject NumberTemplate;
    public Transform NumberPanel;
    public Slider BPPorgress;
    public TMP_Text TimeText;
    public GameObject NoFundsWindow;
    public GameObject ActivateButton;
    public TMP_Text SeasonText;
    public TMP_Text BPTypeText;
    public GameObject ClaimPopup;
    private DateTime BPEndDate;

    bool HasPass => BattlePassData.Instance.HasPass();
    /// <summary>
    /// Reads and writes the season progress inside the local user's metadata on every access; with
    /// no metadata the getter returns a new, unattached SeasonInfo and the setter does nothing.
    /// </summary>
    SeasonInfo SeasonData
    {
        get
        {
            var metaData = bl_DataBase.GetLocalUserMetaData();
            if (metaData == null || metaData.rawData == null) return new SeasonInfo();
            return metaData.rawData.SeasonData;
        }
        set
        {
            var metaData = bl_DataBase.GetLocalUserMetaData();
            if (metaData != null && metaData.rawData != null)
            {
                metaData.rawData.SeasonData = value;
            }
        }
    }

    private static BattlePassManager _Instance;
    /// <summary>
    /// Found lazily in the scene with FindObjectOfType on first use, then cached.
    /// </summary>
    public static BattlePassManager Instance { get { if (_Instance == null) { _Instance = FindObjectOfType<BattlePassManager>(); } return _Instance; } }

    private void Awake()
    {
        // Subscribed in Awake and removed in OnDestroy, so the static event keeps no handler for a
        // destroyed panel.
        bl_DataBase.OnUpdateData += OnUserUpdate;
    }

    private void OnDestroy()
    {
        bl_DataBase.OnUpdateData -= OnUserUpdate;
    }

    void OnUserUpdate(LoginUserInfo userInfo)
    {
        //only if this panel is active
        if (gameObject.activeInHierarchy && bl_DataBase.IsUserLogged && bl_DataBase.Instance != null && bl_DataBase.Instance.LocalUser != null)
        {
            //refresh the data
            BattlePassData.Instance.FetchItems();
            CheckBP();
        }
    }

    void OnEnable()
    {
        if (bl_DataBase.Instance == null || !bl_DataBase.IsUserLogged || bl_DataBase.Instance.LocalUser == null) return;
        BattlePassData.Instance.FetchItems();
        CheckBP();
    }

    public void BuildData()
    {
        if (bl_DataBase.Instance == null || !bl_DataBase.IsUserLogged || bl_DataBase.Instance.LocalUser == null) return;

        var currentUserData = bl_DataBase.Instance.LocalUser;
        bool hasPass = BattlePassData.Instance.HasPass();
        List<BPItemInfo> levels = BattlePassData.Instance.BPLevels;
        // The slider spans zero to the top level's score, and Slider clamps its value, so XP
        // beyond that shows as full.
        BPPorgress.maxValue = BattlePassData.Instance.GetMaxLevelScore();
        BPPorgress.value = SeasonData.PassXP;
        CleanList();

        for (int i = 0; i < levels.Count; i++)
        {
            //instantiate the element template
            GameObject o = Instantiate(RewardTemplate, RewardPanel);
            o.GetComponent<BPItemUI>().Setup(levels[i]);
            o.SetActive(true);

            //Instantiate the number element template
            GameObject n = Instantiate(NumberTemplate, NumberPanel);
            n.SetActive(true);
            // Numbers are 1-based list positions, not LevelID.
            n.transform.Find("Text").GetComponent<TMP_Text>().text = (i + 1).ToString();

            o.GetComponent<Mask>().showMaskGraphic = false;
            //if this level is reached, activate the number indicator
            if (levels[i].LevelID <= BattlePassData.Instance.GetBPLevel().LevelID)
            {
                n.transform.Find("On").gameObject.SetActive(true);
                o.GetComponent<Mask>().showMaskGraphic = true;
            }

        }

        BPTypeText.text = "<b><color=#EB611A>Battle Pass:</color></b> " + (HasPass ? "<color=#FF00F1>Premium</color>" : "Free");
        ActivateButton.SetActive(!HasPass);
    }

    void CleanList()
    {
        // Starts at index 1, keeping the first child of each panel. Destroy is deferred to the end
        // of the frame, so childCount stays the same during the loop and forward indexing reaches
        // every child.
        for (int i = 1; i < RewardPanel.childCount; i++)
        {
            Destroy(RewardPanel.GetChild(i).gameObject);
        }
        for (int i = 1; i < NumberPanel.childCount; i++)
        {
            Destroy(NumberPanel.GetChild(i).gameObject);
        }
    }

    public void UnlockBPLevel(BPItemInfo info, System.Action callback = null)
    {
        if (info.Type == ZENDAVO.Shop.ShopItemType.CoinPack)
        {
            //taken at once, so a second click before the server answers can't add the coins again
            info.Claimed = true;
            bl_DataBase.Instance.UpdateUserCoins(bl_ShopData.Instance.CoinsPacks[info.ID].GetCoins(), info.CoinType, ULoginCoinsOp.Add, () =>
            {
                // Claims are indexed by LevelID - 1, so LevelID is treated as the 1-based position
                // in BPLevels; LevelID 3 writes slot 2.
                SeasonData.Claims[info.LevelID - 1] = true;
                BattlePassData.Instance.BPLevels[info.LevelID - 1].Claimed = true;
                // The sound, callback and rebuild wait for the metadata save, so the UI shows the
                // claim only after it is stored.
                bl_DataBase.Instance.SaveUserMetaData(() =>
                {
                    PlayClaimSound();
                    callback?.Invoke();
                    BuildData();
                });
            });
        }
        else
        {
            StartCoroutine(UpdateBPRewards(info, callback));
        }
    }

    IEnumerator UpdateBPRewards(BPItemInfo item, System.Action callback = null)
    {
        // A full-screen loading overlay covers the lobby until the request ends.
        bl_LobbyUI.Instance.overAllEmptyLoading.SetActive(true);

        var form = bl_DataBaseUtils.CreateWWWForm(FormHashParm.Name, true);
        bl_DataBaseUtils.AddSecureField(form, "type", 0);
        bl_DataBaseUtils.AddSecureField(form, "id", bl_DataBase.Instance.LocalUser.ID);
        bl_DataBaseUtils.AddSecureField(form, "name", bl_DataBase.Instance.LocalUser.LoginName);
        //reset coins
        bl_DataBaseUtils.AddSecureField(form, "coins", 0);
        bl_DataBaseUtils.AddSecureField(form, "coinid", 0);

        //a copy: the user's list takes it only once the shop has stored it
        var plist = new List<bl_ShopPurchase>(bl_DataBase.Instance.LocalUser.ShopData.ShopPurchases);
        bl_ShopPurchase newPurchase = new bl_ShopPurchase();
        newPurchase.ID = item.ID;
        newPurchase.TypeID = (int)item.Type;
        plist.Add(newPurchase);
        // The server receives the whole purchase list, with the new item appended, compiled into
        // one line.
        bl_DataBaseUtils.AddSecureField(form, "line", bl_ShopData.CompilePurchases(plist));

        using (UnityWebRequest w = UnityWebRequest.Post(bl_LoginProDataBase.Instance.GetUrl(bl_LoginProDataBase.URLType.Shop), form))
        {
            yield return w.SendWebRequest();
            if (!bl_UtilityHelper.IsNetworkError(w))
            {
                string result = w.downloadHandler.text;
                // Only a reply containing "done" counts as success; anything else is logged and
                // changes nothing locally.
                if (result.Contains("done"))
                {
                    bl_DataBase.Instance.LocalUser.ShopData.ShopPurchases = plist;
                    //save locally the item purchased
                    bl_ShopData.onItemPurchased?.Invoke();

                    //flag the local data
                    int index = BattlePassData.Instance.BPLevels.FindIndex(x => x.LevelID == item.LevelID);
                    // Here the slot is found by matching LevelID, and that index is reused for
                    // Claims; a LevelID missing from the list makes FindIndex return -1, and
                    // indexing with it throws.
                    BattlePassData.Instance.BPLevels[index].Claimed = true;
                    SeasonData.Claims[index] = true;
                    bl_DataBase.Instance.SaveUserMetaData(null);
                    PlayClaimSound();
                    callback?.Invoke();
                }
                else
                {
                    Debug.LogWarning(result);
                }
            }
            else
            {
                Debug.Log(w.downloadHandler.text);
                Debug.LogError(w.error);
            }
        }

        // Reached after both success and failure, closing the overlay opened at the start.
        bl_LobbyUI.Instance.overAllEmptyLoading.SetActive(false);
    }

    bool CheckBP()
    {
        if (bl_DataBase.Instance == null || !bl_DataBase.IsUserLogged || bl_DataBase.Instance.LocalUser == null) return false;

        var form = new WWWForm();
        form.AddField("type", 3);
        POST(bl_LoginProDataBase.Instance.PhpHostPath + "Season.php", form, (result) =>
        {
            if (result.isError)
            {
                result.PrintError();
                // CancelInvoke stops any pending Invoke calls on this component.
                CancelInvoke();
                return;
            }

            var data = JsonConvert.DeserializeObject<PassData>(result.RawTextReadable);
            BattlePassData.Instance.SeasonData = data;
            // A server season above the stored one wipes XP, pass and claims before the merge.
            // Because ResetBP empties Claims, the branch below then rebuilds one false flag per
            // item.
            if (BattlePassData.GetSeason() > SeasonData.CurrentSeason)
            {
                Debug.Log("<color=green>New Season</color>");
                ResetBP();
            }
            BattlePassData.Instance.BPLevels.Clear();
            BattlePassData.Instance.BPLevels = data.Items;
            //generate the claims list
            if (SeasonData.Claims.Count == 0)
            {
                foreach (var item in data.Items)
                {
                    SeasonData.Claims.Add(false);
                }
                bl_DataBase.Instance.SaveUserMetaData(null);
            }
            else
            {
                // Copies the stored flags onto items by position, so Claims needs at least as many
                // entries as Items.
                for (int i = 0; i < data.Items.Count; i++)
                {
                    data.Items[i].Claimed = SeasonData.Claims[i];
                }
            }

            DateTime currentTime = DateTime.Now;

            // DateTime.Parse reads the text in the current culture's format and throws on text it
            // cannot read.
            BPEndDate = DateTime.Parse(data.EndDate);

            TimeSpan diff = (BPEndDate - currentTime);

            // The panels are rebuilt only while the season has time left; the labels below update
            // either way.
            if (diff.Ticks > 0)
            {
                BuildData();
            }
            // Days is the whole-day part, so 2 days 23 hours shows as 2 Days.
            TimeText.text = $"<b><color=#EB611A>Time Remaining:</color></b>" +
                $" {diff.Days} Days";
            SeasonText.text = $"<b><color=#EB611A>Season:</color></b>" +
                $" {BattlePassData.GetSeason()}";
        });

        return false;
    }

    public void Activate()
    {       
        var passData = BattlePassData.Instance;
        // The wallet is checked against the pass cost in its coin type before anything changes.
        if (!bl_UserWallet.HasFundsFor(passData.PassCost, bl_ZENDAVO.Coins.GetCoinData(passData.PassCoinType)))
        {
            NoFundsWindow.SetActive(true);
            return;
        }

        bl_LobbyUI.Instance.overAllEmptyLoading.SetActive(true);
        SeasonData.Pass = 1;
        bl_DataBase.Instance.SaveUserMetaData(() =>
        {
            bl_LobbyUI.Instance.overAllEmptyLoading.SetActive(false);
        });

        BuildData();
        bl_DataBase.Instance.SubtractCoins(passData.PassCost, passData.PassCoinType);
    }

    void ResetBP()
    {
        // Stamping the current season stops the next CheckBP from treating it as new again.
        SeasonData.PassXP = 0;
        SeasonData.Pass = 0;
        SeasonData.CurrentSeason = BattlePassData.GetSeason();
        SeasonData.Claims.Clear();
        bl_DataBase.Instance.SaveUserMetaData(null);
    }

    /// <summary>
    /// Start a POST web request
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="postData"></param>
    /// <param name="callBack"></param>
    /// <param name="headers"></param>
    public void POST(string uri, WWWForm postData, Action<ULoginResult> callBack, Dictionary<string, string> headers = null)
    {
        StartCoroutine(DoPost(uri, postData, callBack, headers));
    }
    IEnumerator DoPost(string uri, WWWForm postData, Action<ULoginResult> callBack, Dictionary<string, string> headers)
    {
        using (UnityWebRequest www = UnityWebRequest.Post(uri, postData))
        {
            if (headers != null && headers.Count > 0)
            {
                foreach (var h in headers)
                {
                    www.SetRequestHeader(h.Key, h.Value);
                }
            }
            yield return www.SendWebRequest();

            ULoginResult result = new ULoginResult(www);

            // The callback receives every result, errors included, and checks isError itself.
            if (callBack != null) callBack(result);
            www.Dispose();
        }
    }

    void PlayClaimSound()
    {
        // Needs an AudioSource on the same GameObject.
        GetComponent<AudioSource>().Play();
        StartCoroutine(ShowClaimPopup());
    }

    IEnumerator ShowClaimPopup()
    {
        // The popup grows in over 0.2 seconds, stays for two seconds, then shrinks back to zero.
        LeanTween.scale(ClaimPopup, Vector3.one, 0.2f).setEaseOutBack();
        yield return new WaitForSeconds(2);
        LeanTween.scale(ClaimPopup, Vector3.zero, 0.2f).setEaseInBack();
    }
}
