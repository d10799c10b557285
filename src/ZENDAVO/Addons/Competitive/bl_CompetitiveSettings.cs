using UnityEngine;

namespace ZENDAVO.Addons.Competitive
{
    /// <summary>
    /// ScriptableObject central de configurações do sistema Competitivo.
    ///
    /// Por favor, use este asset e mantenha-o SEMPRE em: Resources/CompetitiveSystem/CompetitiveSettings
    /// A propriedade Instance carrega-o automaticamente.
    /// </summary>
    public class bl_CompetitiveSettings : ScriptableObject
    {
        /* -------------------- Carregamento automático do runtime -------------------- */
        private const string ResourcePath = "CompetitiveSystem/CompetitiveSettings";
        /// <summary>
        /// Cached after the first successful load; a null result is retried on every access.
        /// </summary>
        private static bl_CompetitiveSettings _cached;

        public static bl_CompetitiveSettings Instance
        {
            get
            {
                if (_cached == null)
                {
                    // Returns null if the asset is not at this Resources path, so callers must
                    // handle a null Instance.
                    _cached = Resources.Load<bl_CompetitiveSettings>(ResourcePath);
                }
                return _cached;
            }
        }

        /// <summary>
        /// These three flags are read by other components; this asset only stores them.
        /// </summary>
        [Header("Autonomous Mode")]
        [Tooltip("Se FALSE, o Bootstrapper NÃO injeta nada em nenhuma cena automaticamente.")]
        public bool enableAutoBootstrapper = true;

        [Tooltip("Se FALSE, o botão 'JOGAR COMPETITIVO' NÃO aparece automaticamente no Lobby.")]
        public bool injectLobbyMatchmakingButton = true;

        [Tooltip("Se FALSE, a tela de Fim de Partida NÃO é injetada automaticamente nos mapas.")]
        public bool injectEndGameUI = true;
    }
}
