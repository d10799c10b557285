/*
 * Holds the configured kill streak abilities as a ScriptableObject loaded once from Resources and
 * shared by every caller. The handler resets it at startup, asks it per kill which ability to
 * unlock, and clears usage on death.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZENDAVO.Internal.Structures;
using ZENDAVO.Addon.KillStreak;

[CreateAssetMenu(menuName = "ZENDAVO/KillStreak/Data", fileName = "KillStreakData")]
public class bl_KillStreakData : ScriptableObject
{
    [Header("Settings")]
    [BelranixToogle]
    public bool overrideUnlockNotifier = false;

    [Reorderable]
    public List<bl_KillstreakAbilityInfo> killStreaksAbilities = new List<bl_KillstreakAbilityInfo>();

    public float abilityUnlockNotifierTime = 3.5f;

    private static bl_KillStreakData m_Data;
    /// <summary>
    /// Scans in list order and unlocks only the first match per call: with abilities needing 3 and
    /// 5 kills and the first already Available, a count of 5 unlocks the second.
    /// </summary>
    public bool CheckKill(int killNumber, out bl_KillstreakAbilityInfo info)
    {
        for(int i = 0; i < killStreaksAbilities.Count; i++)
        {
            var ability = killStreaksAbilities[i];
            if(ability.KillsRequired <= killNumber && !ability.Available && !ability.Used)
            {
                info = ability;
                ability.Available = true;
                return true;
            }
        }
        info = null;
        return false;
    }

    public bl_KillstreakAbilityInfo GetAbility(AbilityType id)
    {
        return killStreaksAbilities.Find(x=>x.abilityID == id);
    }

    /// <summary>
    /// Locks every ability and stamps its list position into Index, which the handler turns into
    /// the "KillStreak N" input name.
    /// </summary>
    public void ResetAll()
    {
        for (int i = 0; i < killStreaksAbilities.Count; i++)
        {
            killStreaksAbilities[i].Available = false;
            killStreaksAbilities[i].Used = false;
            killStreaksAbilities[i].Index = i;
        }
    }

    public void ResetUsage()
    {
        foreach(var ability in killStreaksAbilities)
        {
            ability.Used = false;
        }
    }

    /// <summary>
    /// Cached after the first lookup; stays null when no "KillStreakData" asset exists under
    /// Resources.
    /// </summary>
    public static bl_KillStreakData Instance
    {
        get
        {
            if (m_Data == null)
            {
                m_Data = Resources.Load("KillStreakData", typeof(bl_KillStreakData)) as bl_KillStreakData;
            }
            return m_Data;
        }
    }
}
