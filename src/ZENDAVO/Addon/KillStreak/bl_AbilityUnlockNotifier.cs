using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addon.KillStreak
{
    [RequireComponent(typeof(CanvasGroup))]
    [RequireComponent(typeof(AudioSource))]
    public class bl_AbilityUnlockNotifier : MonoBehaviour
    {
        /// <summary>
        /// Is an unlock notification currently being shown?
        /// </summary>
        public bool isShowing { get; private set; } = false;

        [Header("References")]
        public GameObject unlockNotifierUI;
        public TextMeshProUGUI unlockNotifierText;
        public Image iconImg;

        [Header("Settings")]
        public AnimationClip showUpAnimation;

        /// <summary>
        /// Starts hidden. Show turns it back on.
        /// </summary>
        private void Awake()
        {
            gameObject.SetActive(false);
            if (iconImg != null)
            {
                iconImg.preserveAspect = true;
                iconImg.enabled = (iconImg.sprite != null);
            }
        }

        public void Show(bl_KillstreakAbilityInfo ability)
        {
            if (ability == null) return;

            // Must run before StartCoroutine below, because Unity will not start a coroutine on an
            // inactive object.
            gameObject.SetActive(true);
            if (unlockNotifierText != null)
            {
                // Shown in upper case. A null name gives empty text.
                unlockNotifierText.text = (ability.AbilityName != null) ? ability.AbilityName.ToUpper() : "";
            }
            if (iconImg != null)
            {
                iconImg.sprite = ability.Icon;
                iconImg.preserveAspect = true;
                iconImg.enabled = (ability.Icon != null);
            }

            StartCoroutine(ShowAnimation());

            // Play unlock sound through UI audio source
            if (bl_KillStreakAbilityUI.Instance != null)
            {
                bl_KillStreakAbilityUI.Instance.PlayUnlockSound();
            }
        }

        /// <summary>
        /// Time on screen is the clip length (or 1 s with no clip) plus notifierTime, e.g. a 0.5 s
        /// clip and a 2 s setting gives 2.5 s.
        /// </summary>
        IEnumerator ShowAnimation()
        {
            isShowing = true;
            if (showUpAnimation != null)
            {
                yield return new WaitForSeconds(showUpAnimation.length);
            }
            else
            {
                yield return new WaitForSeconds(1f);
            }
            // Use configurable notifier time from data, fallback to 2s
            float notifierTime = 2f;
            if(bl_KillStreakData.Instance != null)
            {
                notifierTime = bl_KillStreakData.Instance.abilityUnlockNotifierTime;
            }
            yield return new WaitForSeconds(notifierTime);

            this.gameObject.SetActive(false);
            isShowing = false;

            // Notify the UI that this notifier is done, so the next one can play
            if (bl_KillStreakAbilityUI.Instance != null)
            {
                // Runs after hiding and clearing isShowing, so a queued Show can turn the object back
                // on and start a new run that keeps isShowing set.
                bl_KillStreakAbilityUI.Instance.OnNotifierFinish();
            }
        }
    }
}
