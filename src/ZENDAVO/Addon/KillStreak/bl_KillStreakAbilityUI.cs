/*
 * Runs the kill-streak ability HUD: the ability list, the unlock pop-up and the banner shown when
 * an ability is executed. On Start it hides the notifiers and the list template, then builds one
 * list entry per ability in the kill-streak data and remembers each entry by its ability. Each
 * unlock lights the matching entry and goes to the unlock notifier. The notifier plays unlocks one
 * at a time through a queue that is drained each time it calls OnNotifierFinish. Consuming an
 * ability dims its entry again, and one AudioSource on this object plays both the unlock and
 * execute sounds.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addon.KillStreak
{
    public class bl_KillStreakAbilityUI : MonoBehaviour
    {
        [Header("References")]
        public GameObject executerNotifier;
        public TextMeshProUGUI executerNotifierText;
        public RectTransform abilityListPanel;
        public Image executerIcon;//the ability icon of the ability that is being executed
        public GameObject ExecuterFriendly;
        public GameObject ExecuterEnemy;
        [Space(5)]
        public bl_AbilityUnlockNotifier unlockNotifier;
        public bl_AbilityUIBinding abilityListItemTemplate;
        public AudioClip executeSound;
        public AudioClip unlockSound;

        private AudioSource audioSource;
        /// <summary>
        /// Unlocks waiting while the notifier is busy, played first in, first out, one per
        /// OnNotifierFinish.
        /// </summary>
        private Queue<bl_KillstreakAbilityInfo> pendingNotifier = new Queue<bl_KillstreakAbilityInfo>();
        /// <summary>
        /// Maps each ability to its list entry; if the data lists the same ability twice, only the
        /// first entry is kept here.
        /// </summary>
        private Dictionary<bl_KillstreakAbilityInfo, bl_AbilityUIBinding> cacheListItems = new Dictionary<bl_KillstreakAbilityInfo, bl_AbilityUIBinding>();

        private static bl_KillStreakAbilityUI m_Instance;
        public static bl_KillStreakAbilityUI Instance
        {
            get
            {
                // Found by a scene search on first use and reused until that object is destroyed.
                if (m_Instance == null)
                    m_Instance = FindObjectOfType(typeof(bl_KillStreakAbilityUI)) as bl_KillStreakAbilityUI;

                return m_Instance;
            }
        }

        private void Start()
        {
            if (executerNotifier != null)
            {
                executerNotifier.SetActive(false);
            }
            if (unlockNotifier != null)
            {
                unlockNotifier.gameObject.SetActive(false);
            }
            if (abilityListItemTemplate != null)
            {
                abilityListItemTemplate.gameObject.SetActive(false);
            }
            SetupAbilitiesBindings();
            // May be null when no AudioSource is attached; both sound paths check for that.
            audioSource = GetComponent<AudioSource>();
        }

        /// <summary>
        /// Called from ksHandler to notify an ability unlock
        /// </summary>
        public void OnUnlock(bl_KillstreakAbilityInfo ability)
        {
            if (ability == null) return;

            // Auto-activate the ability UI button for this ability
            if (cacheListItems.ContainsKey(ability) && cacheListItems[ability] != null)
            {
                cacheListItems[ability].Active();
            }

            // Without a notifier only the button lights up.
            if (unlockNotifier == null) return;

            // If overrideUnlockNotifier is enabled, always show immediately
            if (bl_KillStreakData.Instance != null && bl_KillStreakData.Instance.overrideUnlockNotifier)
            {
                // Shown at once even while another unlock is on screen; nothing is added to the
                // queue.
                unlockNotifier.Show(ability);
            }
            else if (unlockNotifier.isShowing)
            {
                // Another notifier is already showing, queue this one
                pendingNotifier.Enqueue(ability);
            }
            else
            {
                unlockNotifier.Show(ability);
            }
        }

        /// <summary>
        /// Called from ksHandler to disable the ability list item UI when the ability is consumed
        /// </summary>
        public void OnConsumeAbility(bl_KillstreakAbilityInfo ability)
        {
            // Null abilities and abilities without an entry are ignored.
            if (ability != null && cacheListItems.ContainsKey(ability) && cacheListItems[ability] != null)
            {
                cacheListItems[ability].Disable();
            }
        }

        public void SetupAbilitiesBindings()
        {
            if (abilityListItemTemplate == null || abilityListPanel == null || bl_KillStreakData.Instance == null) return;

            abilityListItemTemplate.gameObject.SetActive(false);

            // An exception stops the loop, so abilities after the failing one get no entry; the
            // error is logged, not rethrown.
            try
            {
                for (int i = 0; i < bl_KillStreakData.Instance.killStreaksAbilities.Count; i++)
                {
                    bl_KillstreakAbilityInfo info = bl_KillStreakData.Instance.killStreaksAbilities[i];
                    if (info != null)
                    {
                        var go = Instantiate(abilityListItemTemplate.gameObject);
                        go.transform.SetParent(abilityListPanel, false);
                        // Each new entry is moved to the top of the panel, so the list ends up
                        // reversed: abilities A, B, C appear as C, B, A.
                        go.transform.SetAsFirstSibling();
                        go.SetActive(true);
                        bl_AbilityUIBinding binding = go.GetComponent<bl_AbilityUIBinding>();
                        if (binding != null)
                        {
                            if (!cacheListItems.ContainsKey(info))
                            {
                                cacheListItems.Add(info, binding);
                            }
                            // The data index i picks the input slot, so the key label follows data
                            // order, not panel order.
                            binding.Set(info, i);
                        }
                        // Also register the icon in the kill feed
                        if (bl_KillFeedBase.Instance != null && info.Icon != null)
                        {
                            // The kill feed gets the icon under the ability's name.
                            bl_KillFeedBase.Instance.AddCustomIcon(info.AbilityName, info.Icon);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[Kill Streaks] Error setting up abilities bindings: {e.Message}");
            }
        }

        /// <summary>
        /// Called by bl_AbilityUnlockNotifier when its animation finishes
        /// </summary>
        public void OnNotifierFinish()
        {
            // Only one queued unlock is started per finish; the notifier's next finish pulls the
            // one after.
            if (pendingNotifier.Count > 0 && unlockNotifier != null)
            {
                bl_KillstreakAbilityInfo next = pendingNotifier.Dequeue();
                unlockNotifier.Show(next);
            }
        }

        /// <summary>
        /// Play the unlock sound
        /// </summary>
        public void PlayUnlockSound()
        {
            if (audioSource != null && unlockSound != null)
            {
                audioSource.clip = unlockSound;
                audioSource.Play();
            }
        }

        /// <summary>
        /// Called from killstreak ability behavior to notify the user the ability been executed.
        /// </summary>
        public void ShowExecuterNotifier(string text, bool isFriendly, bl_KillstreakAbilityInfo info)
        {
            if (executerNotifier == null) return;
            // A call made while the banner is still up is dropped, not queued.
            if (executerNotifier.activeSelf) return;

            if (executerNotifierText != null)
            {
                executerNotifierText.text = text;
            }
            if (executerIcon != null)
            {
                executerIcon.sprite = info?.Icon;
                executerIcon.preserveAspect = true;
                executerIcon.enabled = (executerIcon.sprite != null);
            }
            if (ExecuterEnemy != null)
            {
                ExecuterEnemy.SetActive(!isFriendly);
            }
            if (ExecuterFriendly != null)
            {
                ExecuterFriendly.SetActive(isFriendly);
            }
            executerNotifier.SetActive(true);
            // Hides the banner after three seconds; the null check covers the object being
            // destroyed before then.
            bl_Extensions.InvokeAfter(this, 3f, () =>
            {
                if (executerNotifier != null)
                {
                    executerNotifier.SetActive(false);
                }
            });

            if (audioSource != null && executeSound != null)
            {
                // Setting a new clip on the shared source replaces any sound still playing, such
                // as the unlock sound.
                audioSource.clip = executeSound;
                audioSource.Play();
            }
        }
    }
}
