/*
 * Small kill-streak helpers: a scene search for the streak manager, run anew on every read, and
 * ordinal formatting of numbers.
 */
using UnityEngine;

namespace ZENDAVO.Addon.KillStreak
{
    public static class bl_KillNotifierUtils
    {
        public static bl_KillStreakManager GetManager
        {
            get
            {
                return Object.FindObjectOfType<bl_KillStreakManager>();
            }
        }

        /// <summary>
        /// Turn a number as string into an Ordinal number
        /// </summary>
        public static string AddOrdinal(int num)
        {
            if (num <= 0) return num.ToString();

            // The teens take "th", so 11, 12 and 112 give "11th", "12th" and "112th", while 22
            // gives "22nd" and 103 gives "103rd"; zero and negatives come back without a suffix.
            int mod = num % 100;
            if (mod >= 11 && mod <= 13)
                return $"{num}th";

            switch (num % 10)
            {
                case 1:
                    return $"{num}st";
                case 2:
                    return $"{num}nd";
                case 3:
                    return $"{num}rd";
                default:
                    return $"{num}th";
            }
        }
    }
}
