/*
 * Draws one news post, with its title, summary, banner and show-time progress bar, and runs the
 * post's action when it is clicked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace ZENDAVO.Addon.News
{
    public class bl_NewsRender : MonoBehaviour
    {
        [SerializeField] private GameObject content = null;
        [SerializeField] private TextMeshProUGUI titleText = null;
        [SerializeField] private TextMeshProUGUI shortText = null;
        [SerializeField] private RawImage image = null;
        [SerializeField] private Image progressImg = null;

        private NewsModel currentNew;

        public void Render(NewsModel newModel)
        {
            this.currentNew = newModel;
            titleText.text = newModel.title;
            shortText.text = newModel.short_body;

            // The image stays black until the texture callback arrives; this fetch does not use
            // the shared cache.
            image.color = Color.black;
            newModel.GetTexture(this, false, (t) =>
            {
                image.color = Color.white;
                image.texture = t;
            });
        }

        public void OnClick()
        {
            // 1 opens action_data as a URL, 2 raises the news event with it, and 3 shows it in the
            // message viewer; any other id does nothing.
            switch (currentNew.action_id)
            {
                case 1:
                    Application.OpenURL(currentNew.action_data);
                    break;
                case 2:
                    bl_GameNews.onNewsEvent?.Invoke(currentNew.action_data);
                    break;
                case 3:
                    bl_NewsMessageViewer.Instance?.Show(currentNew);
                    break;
            }
        }

        public void SetShowProgress(float value)
        {
            if (progressImg == null) return;
            // value runs from 0 when a post starts to 1 when its time is up.
            progressImg.fillAmount = value;
        }

        public void SetActive(bool active)
        {
            content.SetActive(active);
        }
    }
}
