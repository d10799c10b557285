using UnityEngine;

namespace ZENDAVO.Runtime.Badge
{
    /// <summary>
    /// Combat mastery: the EXP/GP bonus in percent that the player's badge grades give, as the server
    /// reports it with each badge sync (the server applies it to the EXP of each score sync).
    /// Instanciado de forma automática antes do carregamento da primeira cena: its badge handler comes
    /// before those of the scene's HUDs, which read the bonus.
    /// </summary>
    public class bl_LansaFenCombatMasteryManager : MonoBehaviour
    {
        private static bl_LansaFenCombatMasteryManager instance;
        public static bl_LansaFenCombatMasteryManager Instance => instance;

        public int ExpBonusPercent { get; private set; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void AutoInitialize()
        {
            if (instance == null)
            {
                GameObject go = new GameObject("bl_LansaFenCombatMasteryManager");
                instance = go.AddComponent<bl_LansaFenCombatMasteryManager>();
                DontDestroyOnLoad(go);
            }
        }

        private void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
            bl_LansaFenBadgeSync.OnBadgesUpdated += OnBadgesUpdated;
        }

        private void OnDestroy()
        {
            bl_LansaFenBadgeSync.OnBadgesUpdated -= OnBadgesUpdated;
        }

        private void OnBadgesUpdated(BadgeData data)
        {
            ExpBonusPercent = data.exp_bonus;
        }
    }
}
