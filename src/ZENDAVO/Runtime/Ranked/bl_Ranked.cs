/*
 * Defines serializable data classes with no logic: a player's ranked profile, its match history
 * entries, a response that wraps a profile with a status and message, and a response that reports
 * score and medal changes after a match sync. The profile holds a list of history items, and the
 * profile response nests one profile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;

namespace ZENDAVO.Runtime.Ranked
{
    /// <summary>
    /// Modelo completo do perfil rankeado do jogador sincronizado do painel web LansaFen
    /// </summary>
    [Serializable]
    public class LansaFenPlayerRankedData
    {
        public int user_id;
        public string nick;

        /// <summary>
        /// A new profile starts with rank_score and highest_score at 1200 and next_rank_score at
        /// 1250, so it sits 50 points below its next threshold.
        /// </summary>
        public int rank_score = 1200;
        public int highest_score = 1200;
        public int placement_done = 0;
        public int progress_percent = 0;

        public int matches_count = 0;
        public int win_count = 0;
        public int lose_count = 0;
        public int draw_count = 0;
        /// <summary>
        /// win_rate and kd_ratio are plain stored values; nothing in this class derives them from
        /// the win, loss, kill or death counts.
        /// </summary>
        public float win_rate = 0;

        public int kill_count = 0;
        public int death_count = 0;
        public float kd_ratio = 0;
        public int headshot_count = 0;
        public int current_streak = 0;
        public int best_streak = 0;

        /// <summary>
        /// The default medal fields describe a single rank together: id 7, named Silver 1 in tier
        /// Silver, division 1, with an icon file named after the id that is also the last part of
        /// icon_url.
        /// </summary>
        public int medal_id = 7;
        public string medal_name = "Silver 1";
        public string tier_name = "Silver";
        public int division = 1;
        public string icon = "7.png";
        public string icon_url = "/assets/images/ranks/ranked/7.png";
        public string color = "#B0C4DE";

        /// <summary>
        /// A fresh profile starts in calibration with five placement matches left.
        /// </summary>
        public bool is_calibrating = true;
        public int placement_left = 5;
        public int next_rank_score = 1250;

        /// <summary>
        /// Starts as an empty list, so a fresh instance never has a null history.
        /// </summary>
        public List<LansaFenRankedHistoryItem> history = new List<LansaFenRankedHistoryItem>();
    }

    /// <summary>
    /// Item de histórico de partidas rankeadas da conta logada
    /// </summary>
    [Serializable]
    public class LansaFenRankedHistoryItem
    {
        public int id;
        public int score_change;
        public string result = "win";
        /// <summary>
        /// Defaults to 1200, matching the profile's starting rank_score.
        /// </summary>
        public int score_after = 1200;
        public string mode = "TDM";
        public string map = "Desert";
        public int kills = 0;
        public int deaths = 0;
        public int headshots = 0;
        public string date = "";
    }

    /// <summary>
    /// Resposta da API web ao puxar os rankings e histórico
    /// </summary>
    [Serializable]
    public class LansaFenRankedApiResponse
    {
        public string status;
        public string message;
        public LansaFenPlayerRankedData data;
    }

    /// <summary>
    /// Resposta retornada pelo servidor após sincronizar a partida
    /// </summary>
    [Serializable]
    public class LansaFenRankedSyncResponse
    {
        public string status;
        public string message;
        public int old_score;
        public int new_score;
        public int score_change;
        public int old_medal;
        public int new_medal;
        public string old_medal_name;
        public string new_medal_name;
        public string tier;
        public string icon_url;
        public string icon;
        public string color;
        public bool is_calibrating;
        public int placement_left;
        public int progress_percent;
        public int next_rank_score;
        public bool promoted;
        public bool demoted;
        public int coins_bonus;
        public int streak;
    }
}
