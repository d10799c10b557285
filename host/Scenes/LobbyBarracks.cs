// Stand-in for the lobby scene's menu canvas with its tab bar and the Barracks window (the game's scenes and
// prefabs are not in the repository): puts the objects and references that the scene holds in place, as loading
// it would.
// `dotnet run --project host -- --user NAME --password PASSWORD MainMenu StandIn.Scenes.LobbyBarracks`
//   Canvas [Default Menu]                  Canvas, bl_LobbyUI (windows "room list", "barracks")
//     Tabs                                 bl_LobbyTabController: "Room List Tab", "Barracks Tab" (each with Text)
//     Room List                            the "room list" window
//     Barracks                             the "barracks" window: bl_BarracksWindow, bl_LansaFenBarracksUIController
//       Buttons/Title/Title Text           the breadcrumb
//       Buttons/<Identity|Avatar|Calling Card|Clan|Level|Ranking> Button (Image, Button, Text), "---------------"
//       Windows/<Identity|Avatars|Calling Cards|Clan|Progress|Ranking>, each opened by its button
//       Windows/Identity/Profile Template/<Emblem|Clan Tag|Calling Card|Level> Box/Text (1)/Image
//       Windows/Progress/LevelProgress/Level Progression/Progress/Text
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZENDAVO.LobbyRedesign;
using ZENDAVO.Runtime.UI;

namespace StandIn.Scenes
{
    public class LobbyBarracks : MonoBehaviour
    {
        static readonly string[,] Tabs =
        {
            { "Identity Button", "Identity", "identity" }, { "Avatar Button", "Avatars", "avatars" },
            { "Calling Card Button", "Calling Cards", "badge" }, { "Clan Button", "Clan", "clan" },
            { "Level Button", "Progress", "level" }, { "Ranking Button", "Ranking", "ranking" },
        };

        void Awake()
        {
            var canvas = Ui("Canvas [Default Menu]", null);
            canvas.SetActive(false);
            canvas.AddComponent<Canvas>();
            var lobby = canvas.AddComponent<bl_LobbyUI>();

            var tabs = Ui("Tabs", canvas.transform);
            var tabBar = tabs.AddComponent<bl_LobbyTabController>();
            tabBar.windowNames = new List<string> { "room list", "barracks" };
            tabBar.tabButtons.Add(Button("Room List Tab", tabs.transform, "SALAS"));
            tabBar.tabButtons.Add(Button("Barracks Tab", tabs.transform, "QUARTEL"));

            lobby.windows.Add(new bl_LobbyUI.WindowUI { Name = "room list", UIRoot = Ui("Room List", canvas.transform) });
            var barracks = Ui("Barracks", canvas.transform);
            lobby.windows.Add(new bl_LobbyUI.WindowUI { Name = "barracks", UIRoot = barracks });

            var t = barracks.transform;
            Text("Title Text", Path(t, "Buttons/Title")).text = "BARRACKS";
            var window = barracks.AddComponent<bl_BarracksWindow>();
            for (int i = 0; i < Tabs.GetLength(0); i++)
            {
                if (Tabs[i, 2] == "clan") Ui("---------------", Path(t, "Buttons")).AddComponent<Image>();
                window.windows.Add(new bl_BarracksWindow.MenuWindow
                {
                    Name = Tabs[i, 2],
                    Window = Path(t, "Windows/" + Tabs[i, 1]).gameObject,
                    OpenButton = Button(Tabs[i, 0], Path(t, "Buttons"), Tabs[i, 2].ToUpper()),
                });
            }
            foreach (var box in new[] { "Emblem Box", "Clan Tag Box", "Calling Card Box", "Level Box" })
                Ui("Image", Text("Text (1)", Path(t, "Windows/Identity/Profile Template/" + box)).transform).AddComponent<Image>();
            Text("Text", Path(t, "Windows/Progress/LevelProgress/Level Progression/Progress")).text = "1500 / 3000 XP";
            barracks.AddComponent<bl_LansaFenBarracksUIController>();
            canvas.SetActive(true);
        }

        static Transform Path(Transform root, string path)
        {
            foreach (var part in path.Split('/')) root = root.Find(part) ?? Ui(part, root).transform;
            return root;
        }

        static GameObject Ui(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        static TextMeshProUGUI Text(string name, Transform parent)
        {
            return Ui(name, parent).AddComponent<TextMeshProUGUI>();
        }

        static Button Button(string name, Transform parent, string label)
        {
            var go = Ui(name, parent);
            go.AddComponent<Image>();
            Text("Text", go.transform).text = label;
            return go.AddComponent<Button>();
        }
    }
}
