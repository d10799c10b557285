using UnityEngine;
using UnityEngine.UI;
using ZENDAVO.Addon.Clan;

namespace ZENDAVO.Addons.ClanRanks
{
    /// <summary>
    /// Gerenciador autônomo de Ranking de Clãs.
    /// Calcula patentes próprias a partir do score do clã do ZENDAVO Clan System.
    /// </summary>
    public class bl_ClanRankManager : MonoBehaviour
    {
        private static bl_ClanRankManager _instance;
        public static bl_ClanRankManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Accessing Instance creates a manager if none exists, so it is never null
                    // after this getter.
                    _instance = FindObjectOfType<bl_ClanRankManager>();
                    if (_instance == null)
                    {
                        GameObject go = new GameObject("bl_ClanRankManager");
                        _instance = go.AddComponent<bl_ClanRankManager>();
                        DontDestroyOnLoad(go);
                    }
                }
                return _instance;
            }
        }

        [Header("── PATENTES DE CLÃ ─────────────────────────────")]
        public string[] rankNames = new string[]
        {
            "Cobre", "Bronze", "Prata", "Ouro", "Platina", "Diamante", "Lenda"
        };
        /// <summary>
        /// Must be ascending and start at 0; each entry is the minimum score of the same-index
        /// name.
        /// </summary>
        public int[] rankThresholds = new int[]
        {
            0, 1000, 5000, 15000, 30000, 50000, 100000
        };

        public Sprite[] rankIcons;

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (_instance != this)
            {
                Destroy(gameObject);
            }
        }

        /// <summary>Retorna o índice da patente com base no score do clã.</summary>
        public int GetRankIndex(int clanScore)
        {
            int rank = 0;
            // Stops at the first threshold above the score; 16000 gives index 3 and negative
            // scores give 0.
            for (int i = 1; i < rankThresholds.Length; i++)
            {
                if (clanScore < rankThresholds[i]) break;
                rank = i;
            }
            return rank;
        }

        /// <summary>Retorna o nome da patente atual com base no score.</summary>
        public string GetRankName(int clanScore)
        {
            int idx = GetRankIndex(clanScore);
            // Returns a fallback when rankNames is shorter than rankThresholds.
            if (idx < rankNames.Length) return rankNames[idx];
            return "Desconhecido";
        }

        /// <summary>Retorna o ícone da patente atual com base no score.</summary>
        public Sprite GetRankIcon(int clanScore)
        {
            if (rankIcons == null || rankIcons.Length == 0) return null;
            int idx = GetRankIndex(clanScore);
            if (idx < rankIcons.Length) return rankIcons[idx];
            // When icons are fewer than tiers, higher tiers reuse the last icon.
            return rankIcons[rankIcons.Length - 1];
        }

        /// <summary>Retorna o percentual de progresso rumo à próxima patente.</summary>
        public float GetRankProgress(int clanScore)
        {
            int idx = GetRankIndex(clanScore);
            int current = rankThresholds[idx];
            // The top tier has no next threshold, so progress runs over a span of 50000 above it;
            // 125000 at the 100000 tier gives 0.5.
            int next = (idx + 1 < rankThresholds.Length) ? rankThresholds[idx + 1] : current + 50000;
            return Mathf.Clamp01((float)(clanScore - current) / (next - current));
        }

        /// <summary>Pega o score atual do clã do jogador local.</summary>
        public int GetLocalClanScore()
        {
            if (bl_DataBase.Instance == null || !bl_DataBase.IsUserLogged) return 0;
            bl_ClanInfo clan = bl_DataBase.Instance.LocalUser.Clan;
            // ID -1 marks no clan and scores as 0.
            if (clan == null || clan.ID == -1) return 0;
            return clan.Score;
        }
    }
}
