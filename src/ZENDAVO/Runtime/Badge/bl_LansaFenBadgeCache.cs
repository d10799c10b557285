/*
 * Keeps one process-wide cache of badge sprites, keyed "CATEGORY_LEVEL", and hands them to callers
 * through callbacks. A cache hit answers at once. On a miss, the first request for a key marks it
 * as loading and starts a coroutine on the singleton component; later requests for the same key
 * only queue their callbacks, and FirePending delivers one result to all of them. Loading tries
 * Resources as a Sprite, then as a Texture2D, then downloads the image from the server. The cache
 * state lives in static collections, so the component instance exists only to run coroutines and
 * do the startup preload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace ZENDAVO.Runtime.Badge
{
    /// <summary>
    /// Cache central de badges LansaFen.
    /// Categorias: ASSAULT, SNIPER, SCOUT, KNIFE, ELITE
    /// Níveis: 0–9 (0 = sem badge)
    ///
    /// Caminho servidor: BASE/assets/images/badge/CATEGORY/LEVEL.PNG
    /// Caminho local (fallback): Resources/Badges/CATEGORY/LEVEL.png
    /// </summary>
    public class bl_LansaFenBadgeCache : MonoBehaviour
    {
        private static bl_LansaFenBadgeCache _instance;
        public static bl_LansaFenBadgeCache Instance
        {
            get
            {
                // Unity's null check also treats a destroyed host as null, so it gets replaced;
                // AddComponent runs Awake immediately, which sets _instance and preloads before
                // the assignment below.
                if (_instance == null)
                {
                    GameObject go = new GameObject("[LansaFen Badge Cache]");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<bl_LansaFenBadgeCache>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Runs after the first scene loads, so local badges are preloaded at startup rather than
        /// on the first badge request.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void AutoInit()
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("[LansaFen Badge Cache]");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<bl_LansaFenBadgeCache>();
            }
        }

        /// <summary>
        /// Keys compare ignoring case, so "assault_3" and "ASSAULT_3" share one entry; entries are
        /// never removed.
        /// </summary>
        static readonly Dictionary<string, Sprite> _cache  = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// _loading holds keys with a load in flight, and _pending holds the callbacks waiting on
        /// each of them.
        /// </summary>
        static readonly HashSet<string>            _loading = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, List<Action<Sprite>>> _pending = new Dictionary<string, List<Action<Sprite>>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Indexed directly by level 0–9, so GradeNames[0] is the no-badge grade.
        /// </summary>
        public static readonly string[] GradeNames = {
            "—", "C1", "C2", "C3", "B1", "B2", "B3", "A1", "A2", "A3"
        };

        public static readonly string[] Categories = {
            "ASSAULT", "SNIPER", "SCOUT", "KNIFE", "ELITE"
        };

        /// <summary>
        /// Parallel to Categories by index; GetCategoryTitle depends on both arrays keeping the
        /// same order and length.
        /// </summary>
        public static readonly string[] CategoryLabels = {
            "Fuzileiro", "Sniper", "Escoteiro", "Especiais", "Elite"
        };

        // The server holding the badge images: the AssetsHostPath of the login settings.
        private static string SERVER_BASE_URL => bl_LoginProDataBase.Instance != null ? bl_LoginProDataBase.Instance.AssetsHostPath.TrimEnd('/') : string.Empty;

        void Awake()
        {
            // A second copy, for example from a scene object, destroys itself so that only one
            // host runs coroutines.
            if (_instance != null && _instance != this) { Destroy(gameObject); return; }
            _instance = this;
            DontDestroyOnLoad(gameObject);
            PreloadLocalBadges();
        }

        // ========== PRELOAD dos locais Resources/Badges/ ==========

        public void PreloadLocalBadges()
        {
            // 5 categories × 10 levels gives 50 Resources lookups, made only for keys not yet
            // cached, so calling this again reloads nothing.
            foreach (string cat in Categories)
            {
                for (int lvl = 0; lvl <= 9; lvl++)
                {
                    string key = $"{cat}_{lvl}";
                    if (!_cache.ContainsKey(key))
                    {
                        // Tenta como Sprite primeiro, depois como Texture2D
                        Sprite sp = Resources.Load<Sprite>($"Badges/{cat}/{lvl}");
                        if (sp == null)
                        {
                            // Covers images imported as plain textures; the sprite spans the whole
                            // texture with a centred pivot.
                            Texture2D tex = Resources.Load<Texture2D>($"Badges/{cat}/{lvl}");
                            if (tex != null)
                                sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                        }
                        // A missing asset leaves its key absent, so GetBadgeSprite will later try
                        // the server for it.
                        if (sp != null) _cache[key] = sp;
                    }
                }
            }
        }

        // ========== API PÚBLICA ==========

        /// <summary>Retorna um Sprite da categoria e nível. Tenta local primeiro, depois rede.</summary>
        public static void GetBadgeSprite(string category, int level, Action<Sprite> onComplete)
        {
            // Null or empty input falls back to ASSAULT, and the level is clamped, so a request
            // for level 12 becomes ASSAULT_9 and -1 becomes level 0.
            if (string.IsNullOrEmpty(category)) category = "ASSAULT";
            category = category.ToUpper();
            level = Mathf.Clamp(level, 0, 9);

            string key = $"{category}_{level}";

            // Cache hit
            if (_cache.TryGetValue(key, out Sprite cached) && cached != null)
            {
                // On a hit the callback runs synchronously, before this method returns; on a miss
                // it runs later from FirePending.
                onComplete?.Invoke(cached);
                return;
            }

            // Já está carregando — adiciona callback na fila
            if (_loading.Contains(key))
            {
                // A load for this key is already running, so the callback is only queued and no
                // second coroutine starts.
                if (!_pending.ContainsKey(key)) _pending[key] = new List<Action<Sprite>>();
                _pending[key].Add(onComplete);
                return;
            }

            // The key must be marked and its callback queued before StartCoroutine, because a
            // Resources hit finishes inside StartCoroutine without yielding and calls FirePending
            // at once.
            _loading.Add(key);
            if (!_pending.ContainsKey(key)) _pending[key] = new List<Action<Sprite>>();
            _pending[key].Add(onComplete);

            Instance.StartCoroutine(Instance.LoadBadgeRoutine(category, level));
        }

        /// <summary>
        /// Versão via chave completa "CATEGORY_LEVEL".
        /// </summary>
        public static void GetBadgeSpriteByKey(string badgeKey, Action<Sprite> onComplete)
        {
            // Parse: "ASSAULT_7" → category="ASSAULT", level=7
            string category = "ASSAULT";
            // For "SNIPER_4" this gives SNIPER and 4; for "SNIPER_x" TryParse fails and sets level
            // to 0; parts after the second are ignored.
            int    level    = 0;
            if (!string.IsNullOrEmpty(badgeKey))
            {
                string[] parts = badgeKey.Split('_');
                if (parts.Length >= 1 && !string.IsNullOrEmpty(parts[0])) category = parts[0].ToUpper();
                // Only a key with no underscore asks the sync component for the player's current
                // level in that category.
                if (parts.Length >= 2) int.TryParse(parts[1], out level);
                else if (bl_LansaFenBadgeSync.Instance != null)
                    level = bl_LansaFenBadgeSync.Instance.GetLevelOfCategory(category);
            }
            GetBadgeSprite(category, level, onComplete);
        }

        /// <summary>
        /// Retorna Texture2D do badge.
        /// Converte o Sprite retornado pelo cache para Texture2D.
        /// </summary>
        public static void GetBadgeTexture(string badgeKey, Action<Texture2D> onComplete)
        {
            GetBadgeSpriteByKey(badgeKey, (Sprite sp) =>
            {
                // A failed load reaches the caller as a null texture.
                onComplete?.Invoke(sp != null ? sp.texture : null);
            });
        }

        /// <summary>Aplica o badge num Image do Unity UI.</summary>
        public static void ApplyBadge(string badgeKey, Image targetImage, bool greyIfZero = true)
        {
            // With no target there is nothing to update, so no load is started.
            if (targetImage == null) return;

            // Parse para extrair category e level
            string category = "ASSAULT";
            int    level    = 0;
            if (!string.IsNullOrEmpty(badgeKey))
            {
                string[] parts = badgeKey.Split('_');
                if (parts.Length >= 1 && !string.IsNullOrEmpty(parts[0])) category = parts[0].ToUpper();
                if (parts.Length >= 2) int.TryParse(parts[1], out level);
                else if (bl_LansaFenBadgeSync.Instance != null)
                    level = bl_LansaFenBadgeSync.Instance.GetLevelOfCategory(category);
            }
            // The clamp is repeated here because this local level decides the grey tint inside the
            // callback.
            level = Mathf.Clamp(level, 0, 9);

            GetBadgeSprite(category, level, (Sprite sp) =>
            {
                // The Image may have been destroyed while the sprite was downloading.
                if (targetImage == null) return;
                targetImage.sprite = sp;
                // Level 0 is tinted a translucent grey; on a failed load the sprite is set to
                // null, and the tint is still applied.
                targetImage.color  = (level == 0 && greyIfZero)
                    ? new Color(0.4f, 0.4f, 0.4f, 0.45f)
                    : Color.white;
            });
        }

        /// <summary>Título de categoria a partir da chave (ex: "ASSAULT" → "Fuzileiro").</summary>
        public static string GetCategoryTitle(string category)
        {
            // The empty default matches ASSAULT's label, the same default category the key parsers
            // use.
            if (string.IsNullOrEmpty(category)) return "Fuzileiro";
            for (int i = 0; i < Categories.Length; i++)
                if (string.Equals(Categories[i], category, StringComparison.OrdinalIgnoreCase))
                    return CategoryLabels[i];
            // An unknown category such as "MEDIC" comes back unchanged as its own title.
            return category;
        }

        /// <summary>Nome do grau (C1–A3) a partir do inteiro 1–9, ou "—" se 0.</summary>
        public static string GetGradeName(int level)
        {
            // For example, level 4 gives "B1"; any value outside 0–9 gives "—".
            if (level >= 0 && level < GradeNames.Length) return GradeNames[level];
            return "—";
        }

        // ========== ROTAS INTERNAS ==========

        IEnumerator LoadBadgeRoutine(string category, int level)
        {
            // The category is already upper-cased and the level clamped, so this key matches the
            // one GetBadgeSprite registered in _loading.
            string key = $"{category}_{level}";

            // ── Tenta Resources/Badges/ primeiro ──
            Sprite localSp = Resources.Load<Sprite>($"Badges/{category}/{level}");
            // Local assets are checked again here for keys the preload did not cache.
            if (localSp != null)
            {
                _cache[key] = localSp;
                FirePending(key, localSp);
                yield break;
            }
            Texture2D localTex = Resources.Load<Texture2D>($"Badges/{category}/{level}");
            if (localTex != null)
            {
                Sprite sp = Sprite.Create(localTex, new Rect(0, 0, localTex.width, localTex.height), new Vector2(0.5f, 0.5f));
                _cache[key] = sp;
                FirePending(key, sp);
                yield break;
            }

            // ── Busca no servidor: /assets/images/badge/CATEGORY/LEVEL.PNG ──
            // O caminho no servidor usa o LEVEL como nome do arquivo (1, 2, 3, ..., 9)
            string url = $"{SERVER_BASE_URL}/assets/images/badge/{category}/{level}.PNG";

            // For SNIPER level 7 this requests {base}/assets/images/badge/SNIPER/7.PNG; when there
            // are no login settings the base is empty and the URL starts with "/".
            using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url))
            {
                // The request gives up after 8 seconds; the using block disposes the request on
                // every path out, including yield break.
                www.timeout = 8;
                yield return www.SendWebRequest();

                // A network error or a null texture drops through to the failure call below.
                if (!bl_UtilityHelper.IsNetworkError(www))
                {
                    Texture2D tex = DownloadHandlerTexture.GetContent(www);
                    if (tex != null)
                    {
                        Sprite sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                        // Downloaded sprites are cached, so each key is fetched from the server at
                        // most once per run.
                        _cache[key] = sp;
                        FirePending(key, sp);
                        yield break;
                    }
                }
            }

            // Falhou
            FirePending(key, null);
        }

        /// <summary>
        /// Failures are not cached, so the next request for a failed key starts a fresh load.
        /// </summary>
        static void FirePending(string key, Sprite result)
        {
            // The loading mark is cleared first, so a callback that asks for the same key again
            // starts a new load instead of queueing behind a finished one.
            _loading.Remove(key);
            if (!_pending.TryGetValue(key, out List<Action<Sprite>> list)) return;
            // The list is removed before callbacks run, so any re-request made inside a callback
            // goes into a new list.
            _pending.Remove(key);
            foreach (var cb in list)
            {
                // Each callback is isolated, so one that throws is only logged, and the rest still
                // receive the result.
                try { cb?.Invoke(result); }
                catch (Exception e) { Debug.LogWarning("[BadgeCache] Callback error: " + e.Message); }
            }
        }
    }
}
