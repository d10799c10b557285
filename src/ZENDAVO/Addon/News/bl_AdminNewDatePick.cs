/*
 * Holds a news post's lifetime as a whole number of days and shows the resulting expiry date as a
 * preview. When a post is edited, it turns the server's end date back into days. The count starts
 * at 7, and zero or less means the post never expires.
 */
using ZENDAVO.ULogin;
using System;
using System.Globalization;
using TMPro;
using UnityEngine;

namespace ZENDAVO.Addon.News
{
    public class bl_AdminNewDatePick : MonoBehaviour
    {
        public TMP_InputField daysInput;
        public TextMeshProUGUI datePreviewText;

        private int days = 7;

        private void Awake()
        {
            // Draws the preview before the admin types anything: the default 7 days, or the day
            // count an edit set up before this window first opened.
            OnPickChange(days.ToString());
        }

        /// <summary>
        /// An empty field resets days to 7 but leaves the preview unchanged; text that is not an
        /// integer also falls back to 7, and in that case the preview is redrawn.
        /// </summary>
        public void OnPickChange(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                days = 7;
                return;
            }

            if (int.TryParse(value, out int d))
            {
                days = d;
            }
            else
            {
                days = 7;
            }

            datePreviewText.text = "EXPIRATION DATE: <b>" + GetExpirationDateString() + "</b>";
        }

        /// <summary>
        /// Adds days to the current UTC date, so 0 or fewer days reads "unlimited" instead of
        /// today's date.
        /// </summary>
        public string GetExpirationDateString()
        {
            if(days <= 0) return "unlimited";

            DateTime expirationDate = DateTime.UtcNow;
            expirationDate = expirationDate.AddDays(days);
            return expirationDate.ToString("MM/dd/yyyy",CultureInfo.InvariantCulture);
        }

        public void SetupDifference(string date)
        {
            // The server sends dates as "yyyy-MM-dd" ("0" for never), while the preview shows
            // "MM/dd/yyyy"; anything unparseable falls back to 7 days.
            if (date == "0")
            {
                days = 0;
            }
            else if(DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime target))
            {
                // Both dates are cut to whole day numbers before subtracting, so the time of day
                // does not matter. An end date ten days after today gives 10; today or an earlier
                // day gives 5.
                var now = TimeSpan.FromTicks(DateTime.UtcNow.Ticks);
                var targetSpan = TimeSpan.FromTicks(target.Ticks);
                var diff = (int)Math.Floor(targetSpan.TotalDays) - (int)Math.Floor(now.TotalDays);
                days = diff;
                if(days <= 0) days = 5;
            }
            else
            {
                days = 7;
                Debug.Log("Couldn't parse date");
            }

            daysInput.text = days.ToString();
            OnPickChange(days.ToString());
        }

        public int GetDays()
        {
            return days;
        }


        public long GetExpitationDateTicks()
        {
            DateTime expirationDate = DateTime.UtcNow;
            expirationDate = expirationDate.AddDays(days);
            return expirationDate.Ticks;
        }
    }
}
