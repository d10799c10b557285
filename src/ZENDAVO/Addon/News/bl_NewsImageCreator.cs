using ZENDAVO.ULogin;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace ZENDAVO.Addon.News
{
    public class bl_NewsImageCreator : MonoBehaviour
    {
        [SerializeField] private Button selectButton = null;
        [SerializeField] private TMP_InputField urlInput = null;
        [SerializeField] private TextMeshProUGUI localUrlText = null;

        public string GetImageUrl()
        {
            if (IsLocalImage())
            {
                return localUrlText.text;
            }
            return urlInput.text;
        }


        private void Start()
        {
            localUrlText.text = "";
            // Local images can only be picked in the editor.
#if !UNITY_EDITOR
            selectButton.interactable = false;
#endif

        }

        public void SelectLocalImage()
        {
            //show open explorer
            Debug.LogWarning("Image selector is only available in the editor.");

            #if UNITY_EDITOR
            var dir = EditorUtility.OpenFilePanel("Picture", bl_ULoginUtils.GetUserDocumentsPath(), "png,jpg");
            if (string.IsNullOrEmpty(dir))
            {
                return;
            }
            localUrlText.text = bl_ULoginUtils.ConvertPathSeparator(dir);
            urlInput.text = "";
#endif
        }

        public void UploadImage()
        {
            
        }

        public void ValidateUrlInput(string url)
        {
            if(IsURL())
            {
                urlInput.SetTextWithoutNotify(url);
                localUrlText.text = "";
                return;
            }
        }

        public void SetUrl(string url)
        {
            urlInput.SetTextWithoutNotify(url);
            localUrlText.text = "";
        }

        public void ResetFields()
        {
            localUrlText.text = "";
            urlInput.text = "";
        }

        public bool IsLocalImage() => !string.IsNullOrEmpty(localUrlText.text);

        public bool IsURL()
        {
            var str = urlInput.text;

            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            if (Uri.TryCreate(str, UriKind.Absolute, out Uri uriResult))
            {
                if (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsEmpty() => string.IsNullOrEmpty(GetImageUrl());
    }
}
