// Test helper: the lobby scene's battle pass window made as its scene would hold it (the game's
// scenes and prefabs are not in the repository): the objects and references loading it would put in place.
//   Lobby                                   bl_LobbyUI; Loading = its overAllEmptyLoading (inactive)
//     BattlePass                            BattlePassManager + AudioSource, the window (open)
//       Content/TextGroup                   SeasonText, TimeText, BPTypeText, UpgradeButton (→ Activate, with
//                                           Price: BattlePassCostUI with Text and Icon)
//       Content/Progress                    the Slider
//       Content/ScollRect/Content/PremiumPanel   rewards; child 0 "BPItem [Template]" (BPItemUI, Mask)
//       Content/ScollRect/Content/NumbersPanel   level numbers; child 0 "Number [Template]" (Text, On)
//       Content/NoFundsWindow, Content/ClaimPopup
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace StandIn.Scenes
{
    public class BattlePassWindow : MonoBehaviour
    {
        void Awake()
        {
            var lobby = Ui("Lobby", null);
            lobby.AddComponent<Canvas>();
            var lobbyUI = lobby.AddComponent<bl_LobbyUI>();
            var window = Ui("BattlePass", lobby.transform);
            window.SetActive(false);
            lobbyUI.overAllEmptyLoading = Ui("Loading", lobby.transform);
            lobbyUI.overAllEmptyLoading.SetActive(false);

            var manager = window.AddComponent<BattlePassManager>();
            window.AddComponent<AudioSource>().clip = AudioClip.Create("Claim", 4410, 1, 44100, false);
            var content = Ui("Content", window.transform).transform;
            var group = Ui("TextGroup", content).transform;
            manager.SeasonText = Text("SeasonText", group);
            manager.TimeText = Text("TimeText", group);
            manager.BPTypeText = Text("BPTypeText", group);
            manager.ActivateButton = Ui("UpgradeButton", group);
            manager.ActivateButton.AddComponent<Image>();
            manager.ActivateButton.AddComponent<Button>().onClick.AddListener(manager.Activate);
            Text("Text", manager.ActivateButton.transform).text = "UPGRADE";
            var price = Ui("Price", manager.ActivateButton.transform);
            var cost = price.AddComponent<BattlePassCostUI>();
            cost.Cost = Text("Text", price.transform);
            cost.Icon = Ui("Icon", price.transform).AddComponent<Image>();
            manager.BPPorgress = Ui("Progress", content).AddComponent<Slider>();

            var list = Ui("ScollRect", content).transform;
            var listContent = Ui("Content", list).transform;
            manager.RewardPanel = Ui("PremiumPanel", listContent).transform;
            manager.RewardTemplate = RewardTemplate(manager.RewardPanel);
            manager.NumberPanel = Ui("NumbersPanel", listContent).transform;
            manager.NumberTemplate = Ui("Number [Template]", manager.NumberPanel);
            Text("Text", manager.NumberTemplate.transform);
            Ui("On", manager.NumberTemplate.transform).SetActive(false);
            manager.NumberTemplate.SetActive(false);

            manager.NoFundsWindow = Ui("NoFundsWindow", content);
            Text("Text", manager.NoFundsWindow.transform).text = "You don't have enough coins.";
            manager.NoFundsWindow.SetActive(false);
            manager.ClaimPopup = Ui("ClaimPopup", content);
            Text("Text", manager.ClaimPopup.transform).text = "REWARD CLAIMED";
            manager.ClaimPopup.transform.localScale = Vector3.zero;

            window.SetActive(true);
        }

        static GameObject RewardTemplate(Transform parent)
        {
            var tile = Ui("BPItem [Template]", parent);
            tile.AddComponent<Image>();
            tile.AddComponent<Mask>();
            var item = tile.AddComponent<BPItemUI>();
            item.NameText = Text("Name", tile.transform);
            item.Preview = Ui("Preview", tile.transform).AddComponent<Image>();
            item.FreeTitle = Ui("Free", tile.transform);
            item.PremiumTitle = Ui("Premium", tile.transform);
            item.Highlight = Ui("Highlight", tile.transform);
            item.Locked = Ui("Locked", tile.transform);
            tile.SetActive(false);
            return tile;
        }

        static GameObject Ui(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        static TMP_Text Text(string name, Transform parent)
        {
            return Ui(name, parent).AddComponent<TextMeshProUGUI>();
        }
    }
}
