/*
 * Drives one reward tile in the battle pass list. Setup binds a BPItemInfo and sets the name,
 * title, preview, lock and highlight. The pointer handlers enlarge the tile on hover and ask
 * BattlePassManager to claim on click. Every check reads CanClaim, which is computed fresh on each
 * read, so the tile follows claims and pass purchases without another Setup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ZENDAVO.Shop;
using System.Linq;

public class BPItemUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public TMP_Text NameText;
    public Image Preview;
    public GameObject FreeTitle;
    public GameObject PremiumTitle;
    public GameObject Highlight;
    public GameObject Locked;

    private BPItemInfo info;

    /// <summary>
    /// An item is claimable when it is not yet claimed, its XP is reached, and it is either free or
    /// backed by a pass. Coin packs use the local Claimed flag, while other items ask the purchase
    /// records. A premium item with enough XP but no pass gives false.
    /// </summary>
    bool CanClaim
    {
        get
        {
            bool isPremium = info.BPItemType == BPItemType.Premium;
            bool hasPass = BattlePassData.Instance.HasPass();
            if (info.Type == ShopItemType.CoinPack)
            {
                return (!info.Claimed && info.IsReached()) && (!isPremium || hasPass);
            }
            else
            {
                return (!info.IsClaimed() && info.IsReached()) && (!isPremium || hasPass);
            }
            
        }
    }

    public void Setup(BPItemInfo info)
    {
        this.info = info;

        if (info.Type == ShopItemType.CoinPack)
        {
            var coinData = bl_ZENDAVO.Coins.GetCoinData(info.CoinType);
            string coinName = (coinData != null) ? coinData.CoinName : "Coins";
            NameText.text = $"{GetNumericPart(info.ItemName)} {coinName}";
        }
        else
        {
            NameText.text = info.ItemName;
        }

        bool free = info.BPItemType == BPItemType.Free;
        FreeTitle.SetActive(free);
        PremiumTitle.SetActive(!free);
        Preview.sprite = info.GetPreview();

       bool pass = BattlePassData.Instance.HasPass();
        // Only premium tiles lock, and only while the player lacks a pass.
        Locked.SetActive(!pass && !free);
        Highlight.SetActive(CanClaim);
    }

    public void ClaimItem()
    {
        BattlePassManager.Instance.UnlockBPLevel(info);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        //don't show the highlight if the item is already unlocked or is locked
        if (!CanClaim) return;

        LeanTween.scale(this.gameObject, new Vector3(1.1f, 1.1f, 1.1f), 0.2f).setEaseInOutBack();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        //don't show the highlight if the item is already unlocked or is locked
        if (!CanClaim) return;

        LeanTween.scale(this.gameObject, Vector3.one, 0.2f);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!CanClaim) return;

        // The callback runs after the claim is stored, so the tile shrinks back and the highlight
        // turns off once CanClaim becomes false.
        BattlePassManager.Instance.UnlockBPLevel(info, () =>
        {
            LeanTween.scale(this.gameObject, Vector3.one, 0.2f);
            Highlight.SetActive(CanClaim);
        });
    }

    string GetNumericPart(string st)
    {
        // Keeps only the digits, in order, so "1,500 Gold" becomes "1500".
        return string.Concat( st.Where(char.IsDigit));
    }
}
