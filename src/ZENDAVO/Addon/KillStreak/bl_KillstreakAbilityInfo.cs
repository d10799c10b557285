/*
 * Serializable settings for one killstreak ability, together with runtime flags for whether it is
 * available or used. Consume clears it from the handler's available list and updates the UI.
 */
using UnityEngine;

namespace ZENDAVO.Addon.KillStreak
{
    [System.Serializable]
    public class bl_KillstreakAbilityInfo
    {
        public AbilityType abilityID;
        public StackingRule stackingRule;
        public string AbilityName = "";
        public int KillsRequired = 2;
        [ZENDAVOEditor.SpritePreview] public Sprite Icon;
        public float WorkingTime = 5;

        [BelranixToogle]
        public bool CanBeInterrupted = true;
        [BelranixToogle]
        public bool syncExecuter = true;

        public bl_KillStreakAbilityBase abilityExecuter;

        /// <summary>
        /// Not saved with the asset, so it starts at 0 and must be assigned at runtime.
        /// </summary>
        [System.NonSerialized]
        public int Index = 0;
        public bool Available { get; set; }
        public bool Used { get; set; }

        public void Consume()
        {
            // The flags are set before the handler and UI are notified, so both see the ability as
            // used.
            Available = false;
            Used = true;
            bl_KillStreakHandler.Instance.RemoveAbilityFromAvailable(this);
            bl_KillStreakAbilityUI.Instance.OnConsumeAbility(this);
        }
    }
}
