/*
 * Loads clan emblems built from up to three stacked images (background, outline, symbol) and shows
 * them on UI Images. A clan's mark numbers come from a static cache. That cache is filled either
 * by RegisterClanMark or by a form POST to the clans backend. Each mark number becomes a sprite
 * key such as BG_4. GetSprite resolves that key from its cache, then from Resources, then by
 * downloading a PNG from the clan marks host. The caches are static and shared by every caller;
 * one persistent manager object exists to run the coroutines for network calls, and results arrive
 * through callbacks, at once on cache or local hits and later after a download.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace ZENDAVO.Addon.Clan
{
    public class bl_ClanMarkManager : MonoBehaviour
    {
        private static bl_ClanMarkManager _instance;
        /// <summary>
        /// The first read creates a GameObject that survives scene loads and carries the manager,
        /// so static methods can start coroutines without a manager placed in a scene.
        /// </summary>
        public static bl_ClanMarkManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("[ClanMark Manager]");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<bl_ClanMarkManager>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Runs after the first scene loads so the manager exists before any request; the null
        /// check skips creation if Instance was already read.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void AutoInit()
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("[ClanMark Manager]");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<bl_ClanMarkManager>();
            }
        }

        private void Awake()
        {
            // A second manager, for example one placed in a scene, destroys itself so the first
            // registered one stays the coroutine host.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }

        // The server base URL where clan images are hosted: the ClanMarksHostPath of the login settings
        private static string SERVER_BASE_URL => bl_LoginProDataBase.Instance != null ? bl_LoginProDataBase.Instance.ClanMarksHostPath.TrimEnd('/') : string.Empty;

        // Cache
        private static readonly Dictionary<string, Sprite> _spriteCache = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds mark numbers per clan ID, written by registration and by every finished fetch,
        /// including all-zero results, so a cached ID is answered without another request.
        /// </summary>
        private static readonly Dictionary<int, ClanMarkData> _clanDataCache = new Dictionary<int, ClanMarkData>();
        /// <summary>
        /// Holds clan IDs with a backend request in flight, so concurrent callers for the same ID
        /// wait for the first result.
        /// </summary>
        private static readonly HashSet<int> _fetchingClans = new HashSet<int>();

        /// <summary>
        /// A value of zero or less in a field means that layer is absent; HasMark looks only at the
        /// background.
        /// </summary>
        [Serializable]
        public struct ClanMarkData
        {
            public int mark1; // Background
            public int mark2; // Outline
            public int mark3; // Symbol

            public bool HasMark => mark1 > 0;

            public ClanMarkData(int m1, int m2, int m3)
            {
                mark1 = m1;
                mark2 = m2;
                mark3 = m3;
            }
        }
        
        /// <summary>
        /// Registers pre-fetched clan marks so they don't need to be fetched separately.
        /// </summary>
        public static void RegisterClanMark(int clanID, int m1, int m2, int m3)
        {
            // Non-positive IDs are ignored; a registration overwrites any cached or fetched value
            // for that clan.
            if (clanID <= 0) return;
            _clanDataCache[clanID] = new ClanMarkData(m1, m2, m3);
        }

        /// <summary>
        /// Gets clan marks from the cache or fetches them from the server.
        /// </summary>
        public static void GetClanMarkData(int clanID, Action<ClanMarkData> onComplete)
        {
            // IDs of zero or less answer at once with an empty mark (HasMark false) and never
            // reach the network.
            if (clanID <= 0)
            {
                onComplete?.Invoke(new ClanMarkData(0, 0, 0));
                return;
            }

            if (_clanDataCache.TryGetValue(clanID, out ClanMarkData cached))
            {
                onComplete?.Invoke(cached);
                return;
            }

            // On a cache miss the callback runs only after the coroutine finishes, on a later
            // frame.
            Instance.StartCoroutine(Instance.FetchClanMarkDataRoutine(clanID, onComplete));
        }

        private IEnumerator FetchClanMarkDataRoutine(int clanID, Action<ClanMarkData> onComplete)
        {
            // Wait if already fetching by polling
            if (_fetchingClans.Contains(clanID))
            {
                // Polls every frame for up to five seconds. For example, if another request is in
                // flight at Time.time 10, this caller waits until 15 at most. If that result is
                // cached by then it is used; otherwise this caller sends its own request.
                float timeout = Time.time + 5f;
                while (_fetchingClans.Contains(clanID) && Time.time < timeout)
                {
                    yield return null;
                }
                
                // Check cache again
                if (_clanDataCache.TryGetValue(clanID, out ClanMarkData cachedResult))
                {
                    onComplete?.Invoke(cachedResult);
                    yield break;
                }
            }

            // Cleared only at the end of this routine, after the result is cached.
            _fetchingClans.Add(clanID);

            WWWForm form = new WWWForm();
            form.AddField("type", 1); // Type 1: Clan Data
            // Sends the user token as the hash field, or an empty string if there is no database
            // instance.
            form.AddField("hash", bl_DataBase.Instance != null ? bl_DataBase.Instance.GetUserToken() : "");
            form.AddField("clanID", clanID);

            string backendUrl = bl_LoginProDataBase.Instance != null ? bl_LoginProDataBase.Instance.GetUrl(bl_LoginProDataBase.URLType.Clans) : "";

            // Starts as all zeros, so a missing URL, a network error, a short reply or a reply
            // without "yes" in its first field all produce an empty mark.
            ClanMarkData result = new ClanMarkData(0, 0, 0);

            if (!string.IsNullOrEmpty(backendUrl))
            {
                using (UnityWebRequest www = UnityWebRequest.Post(backendUrl, form))
                {
                    yield return www.SendWebRequest();

                    if (!bl_UtilityHelper.IsNetworkError(www))
                    {
                        string resultStr = www.downloadHandler.text;
                        string[] data = resultStr.Split('|');

                        // The reply is a '|'-separated record and the marks are read from fields
                        // 9, 10 and 11, so at least 12 fields are required. A field that fails to
                        // parse leaves its mark at 0.
                        if (data.Length >= 12 && data[0].Contains("yes"))
                        {
                            int.TryParse(data[9], out result.mark1);
                            int.TryParse(data[10], out result.mark2);
                            int.TryParse(data[11], out result.mark3);
                        }
                    }
                }
            }

            // Caches the result before clearing the in-flight flag, so a waiting caller finds it
            // as soon as the flag drops.
            _clanDataCache[clanID] = result;
            _fetchingClans.Remove(clanID);
            onComplete?.Invoke(result);
        }
        
        /// <summary>
        /// Applies clan marks to the specified UI Images. Handles null parameters gracefully if you just want to render a specific layer.
        /// </summary>
        public static void ApplyClanMark(int mark1, int mark2, int mark3, Image targetBg, Image targetOutline = null, Image targetSymbol = null)
        {
            // Without a background image nothing changes, even if outline or symbol images are
            // given.
            if (targetBg == null) return;

            // Fast path: Default emblem if no mark is set
            if (mark1 <= 0)
            {
                // A non-positive background means no mark: the NoClanEmblem sprite fills the
                // background and the other layers are hidden.
                GetSprite("NoClanEmblem", (sp) =>
                {
                    if (targetBg != null)
                    {
                        targetBg.sprite = sp;
                        targetBg.color = Color.white;
                        targetBg.preserveAspect = true;
                        targetBg.gameObject.SetActive(true);
                    }
                });
                
                if (targetOutline != null) targetOutline.gameObject.SetActive(false);
                if (targetSymbol != null) targetSymbol.gameObject.SetActive(false);
                
                return;
            }

            // Layer 1: Background
            string bgKey = $"BG_{mark1}";
            // The sprite may arrive on a later frame; the null check skips images destroyed in the
            // meantime, using Unity's overloaded equality.
            GetSprite(bgKey, (sp) =>
            {
                if (targetBg != null)
                {
                    targetBg.sprite = sp;
                    targetBg.color = Color.white;
                    targetBg.preserveAspect = true;
                    targetBg.gameObject.SetActive(true);
                }
            });

            // Layer 2: Outline
            if (targetOutline != null)
            {
                // A layer is shown only when its mark is positive, otherwise it is hidden right
                // away. For example, marks (3, 0, 7) show BG_3 and SYMBOL_7 with no outline.
                if (mark2 > 0)
                {
                    string outlineKey = $"OUTLINE_{mark2}";
                    GetSprite(outlineKey, (sp) =>
                    {
                        if (targetOutline != null) // Safety if destroyed
                        {
                            targetOutline.sprite = sp;
                            targetOutline.color = Color.white;
                            targetOutline.preserveAspect = true;
                            targetOutline.gameObject.SetActive(true);
                        }
                    });
                }
                else
                {
                    targetOutline.gameObject.SetActive(false);
                }
            }

            // Layer 3: Symbol
            if (targetSymbol != null)
            {
                if (mark3 > 0)
                {
                    string symbolKey = $"SYMBOL_{mark3}";
                    GetSprite(symbolKey, (sp) =>
                    {
                        if (targetSymbol != null) // Safety if destroyed
                        {
                            targetSymbol.sprite = sp;
                            targetSymbol.color = Color.white;
                            targetSymbol.preserveAspect = true;
                            targetSymbol.gameObject.SetActive(true);
                        }
                    });
                }
                else
                {
                    targetSymbol.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Resolves a key in this order: cache, Resources as a sprite, Resources as a texture, then
        /// server download. The callback may run synchronously or on a later frame, and receives
        /// null for an empty key or a failed download.
        /// </summary>
        public static void GetSprite(string key, Action<Sprite> onComplete)
        {
            if (string.IsNullOrEmpty(key))
            {
                onComplete?.Invoke(null);
                return;
            }

            // 1. Check Cache
            if (_spriteCache.TryGetValue(key, out Sprite cachedSprite) && cachedSprite != null)
            {
                onComplete?.Invoke(cachedSprite);
                return;
            }

            // 2. Try Local Resources (Fastest)
            // Path: Resources/ClanMarks/{key}.png
            string resourcePath = "ClanMarks/" + key;
            
            // Adjust path based on category for cleaner organization
            if (key.StartsWith("BG_")) resourcePath = "ClanMarks/BG/" + key;
            else if (key.StartsWith("OUTLINE_")) resourcePath = "ClanMarks/OUTLINE/" + key;
            else if (key.StartsWith("SYMBOL_")) resourcePath = "ClanMarks/SYMBOL/" + key;

            // Prefixed keys load from a matching subfolder, for example BG_4 from
            // ClanMarks/BG/BG_4; other keys such as NoClanEmblem sit directly under ClanMarks.
            Sprite localSprite = Resources.Load<Sprite>(resourcePath);
            if (localSprite != null)
            {
                _spriteCache[key] = localSprite;
                onComplete?.Invoke(localSprite);
                return;
            }
            
            // Potentially also loaded as Texture2D if the sprite is not directly available. Let's check Texture2D if Sprite failed.
            Texture2D localTex = Resources.Load<Texture2D>(resourcePath);
            if (localTex != null)
            {
                // Wraps the whole texture in a sprite pivoted at its centre and caches it, so
                // later calls skip the load.
                localSprite = Sprite.Create(localTex, new Rect(0, 0, localTex.width, localTex.height), new Vector2(0.5f, 0.5f));
                _spriteCache[key] = localSprite;
                onComplete?.Invoke(localSprite);
                return;
            }

            // 3. Fallback: Download from Server
            // We use the instance coroutine
            Instance.StartCoroutine(Instance.DownloadSpriteRoutine(key, onComplete));
        }

        /// <summary>
        /// Downloads from the clan marks host, using the same category subfolders as the Resources
        /// lookup.
        /// </summary>
        private IEnumerator DownloadSpriteRoutine(string key, Action<Sprite> onComplete)
        {
             string category = "";
             if (key.StartsWith("BG_")) category = "BG/";
             else if (key.StartsWith("OUTLINE_")) category = "OUTLINE/";
             else if (key.StartsWith("SYMBOL_")) category = "SYMBOL/";
             
             // For example, OUTLINE_2 becomes the host path plus /OUTLINE/OUTLINE_2.png; without
             // login settings the base is empty and the URL starts with a slash.
             string url = $"{SERVER_BASE_URL}/{category}{key}.png";
             
             // Use UnityWebRequestTexture
             using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url))
             {
                 yield return www.SendWebRequest();
                 
                 if (!bl_UtilityHelper.IsNetworkError(www))
                 {
                     Texture2D tex = DownloadHandlerTexture.GetContent(www);
                     if (tex != null)
                     {
                         // Only a successful download is cached; on an error or a null texture the
                         // callback gets null, and the next request for that key tries again.
                         Sprite newSp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                         _spriteCache[key] = newSp;
                         onComplete?.Invoke(newSp);
                         yield break; // Exit if successful
                     }
                 }
             }
             
             // If download fails, we just return null and don't pollute the cache
             onComplete?.Invoke(null);
        }
    }
}
