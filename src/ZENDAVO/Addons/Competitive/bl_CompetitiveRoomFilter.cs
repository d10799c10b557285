using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using System.Collections.Generic;

namespace ZENDAVO.Addons.Competitive
{
    public class bl_CompetitiveRoomFilter : MonoBehaviour
    {
        [Header("UI")]
        public Toggle rankedToggle;

        /// <summary>
        /// Static, so the choice is shared by all instances and outlives this component.
        /// </summary>
        public static bool IsRankedChecked = false;

        private void OnEnable()
        {
            if (rankedToggle != null)
            {
                // The shared choice follows what the toggle shows when the menu opens.
                IsRankedChecked = rankedToggle.isOn;
                rankedToggle.onValueChanged.AddListener(OnToggleChanged);
            }
        }

        private void OnDisable()
        {
            if (rankedToggle != null)
            {
                rankedToggle.onValueChanged.RemoveListener(OnToggleChanged);
            }
        }

        private void OnToggleChanged(bool value)
        {
            IsRankedChecked = value;
        }

        /// <summary>
        /// Chamado ao criar uma sala (pré-sala) para aplicar a propriedade 'isComp'.
        /// </summary>
        public static void ApplyToRoomOptions(RoomOptions options)
        {
            if (options.CustomRoomProperties == null)
                options.CustomRoomProperties = new Hashtable();

            // Written as an int because the SQL filter compares isComp = 1.
            options.CustomRoomProperties["isComp"] = IsRankedChecked ? 1 : 0;

            // Garante que a propriedade 'isComp' esteja exposta no Lobby SQL para podermos pesquisar
            if (options.CustomRoomPropertiesForLobby == null)
            {
                options.CustomRoomPropertiesForLobby = new string[] { "isComp" };
            }
            else
            {
                // A copy is rebuilt so existing lobby properties are kept and isComp is never
                // listed twice.
                var propsList = new List<string>(options.CustomRoomPropertiesForLobby);
                if (!propsList.Contains("isComp"))
                    propsList.Add("isComp");
                options.CustomRoomPropertiesForLobby = propsList.ToArray();
            }
        }

        /// <summary>
        /// Verifica se uma sala é classificada.
        /// </summary>
        public static bool IsRoomRanked(RoomInfo info)
        {
            if (info.CustomProperties != null && info.CustomProperties.ContainsKey("isComp"))
            {
                object val = info.CustomProperties["isComp"];
                // Accepts bool or int; any other type, or a missing key, counts as not ranked.
                if (val is bool b) return b;
                if (val is int i) return i == 1;
            }
            return false;
        }
    }
}
