/*
 * Admin form that builds a news post from its title, body, image, expiry and action inputs and
 * posts it to bl_News.php, either as a new post or as an edit of the post passed to SetupNewModel.
 * isEdit and editingNew hold the post being edited. Hiding the window clears them along with the
 * fields, and the button label switches between "SAVE EDIT" and "CREATE NEW" to match. A chosen
 * local image file is sent as binary data in the same form.
 */
using ZENDAVO.ULogin;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static ZENDAVO.ULogin.bl_AdminWindowManager;

namespace ZENDAVO.Addon.News
{
    public class bl_AdminNewsCreator : MonoBehaviour
    {
        [SerializeField] private TMP_InputField titleInput = null;
        [SerializeField] private TMP_InputField bodyInput = null;
        [SerializeField] private bl_NewsImageCreator imageSelector = null;
        [SerializeField] private bl_AdminNewDatePick dateSelector = null;
        [SerializeField] private bl_AdminNewsActionCreator actionSelector = null;
        [SerializeField] private Button createButton = null;
        [SerializeField] private GameObject loadingUI = null;

        private bool isEdit = false;
        private NewsModel editingNew;
        private TextMeshProUGUI ActionTypeText;

        private static bl_ULoginWebRequest _webRequest = null;

        /// <summary>
        /// Each call builds a new request object bound to reference, and the static field keeps
        /// only the latest one.
        /// </summary>
        public static bl_ULoginWebRequest WebRequest(MonoBehaviour reference)
        {
            _webRequest = new bl_ULoginWebRequest(reference);

            return _webRequest;
        }

        private void Awake()
        {
            ActionTypeText = createButton.GetComponentInChildren<TextMeshProUGUI>();
        }

        /// <summary>
        /// Fields are cleared only after an edit, so a half-written new post survives leaving the
        /// window.
        /// </summary>
        private void OnDisable()
        {
            if (isEdit)
            {
                ResetFields();
                isEdit = false;
            }
            ActionTypeText.text = "CREATE NEW";
        }

        /// <summary>
        /// A post with an empty title is not sent. end_date carries the picker's day count, not a
        /// date.
        /// </summary>
        public void CreateNew()
        {
            var title = titleInput.text;
            if (string.IsNullOrEmpty(title))
            {
                Debug.LogWarning("Title is empty");
                return;
            }
                  
            var newToCreate = new NewCreateRequest()
            {
                title = title,
                short_body = bodyInput.text,
                image_url = imageSelector.GetImageUrl(),
                end_date = dateSelector.GetDays().ToString(),
                action_id = actionSelector.GetSelectedAction(),
                action_data = actionSelector.GetOptionValue(),
            };

            //we give the ID if it's editing
            if (isEdit)
            {
                newToCreate.id = editingNew.id;
            }

            WWWForm form = new WWWForm();
            // Request type 4 is an edit and 1 is a creation.
            form.AddField("type", isEdit ? 4 : 1);
            form.AddField("hash", bl_LoginProDataBase.GetAPIToken());
            newToCreate.AddFields(ref form);
            // Only a non-empty value that is not an http or https URL is treated as a local file.
            if (!imageSelector.IsURL() && !imageSelector.IsEmpty())
            {
                // upload the image
                var path = imageSelector.GetImageUrl();
                // If the file is missing, the form still carries the local path as image_url but
                // no image data.
                if (File.Exists(path))
                {
                    var ext = Path.GetExtension(path);
                    var data = File.ReadAllBytes(path);
                    var name = Path.GetFileNameWithoutExtension(path);
                    // A random seven-character suffix keeps uploads with the same file name apart.
                    name += "_" + bl_StringUtility.GenerateKey(7);
                    string type = "image/png";
                    // Only lower-case .jpg and .jpeg map to image/jpeg; every other extension is
                    // sent as image/png.
                    if (ext == ".jpg")
                    {
                        type = "image/jpeg";
                    }
                    else if (ext == ".jpeg")
                    {
                        type = "image/jpeg";
                    }

                    form.AddField("ext", ext);
                    form.AddBinaryData("newImg", data, name + ext, type);
                }
            }
            // The button stays disabled until the response arrives, so the post cannot be sent
            // twice in the meantime.
            createButton.interactable = false;
            loadingUI.SetActive(true);
            WebRequest(this).POST(bl_LoginProDataBase.GetAPIEndpoint("bl_News.php"), form, (r) =>
            {
                // Kept before the window change below, whose OnDisable clears isEdit.
                bool edited = isEdit;
                createButton.interactable = true;
                loadingUI.SetActive(false);
                if (r.isError)
                {
                    r.PrintError();
                    return;
                }

                if (bl_LoginProDataBase.Instance.FullLogs)
                    r.Print(false);

                // On success the fields are cleared and the list window opens; on an error or any
                // other code the form keeps its contents so it can be sent again.
                if (r.HTTPCode == 200)
                {
                    ResetFields();
                    bl_AdminNewsManager.Instance.OpenWindow("list");
                    if (!edited)
                        Debug.Log("New post created.");
                    else
                        Debug.Log("Post edited.");
                }
                else
                {
                    r.Print(true);
                }

            });
        }

        public void SetupNewModel(NewsModel newsModel)
        {
            titleInput.text = newsModel.title;
            bodyInput.text = newsModel.short_body;
            imageSelector.SetUrl(newsModel.img_url);
            actionSelector.SetAction(newsModel.action_id, newsModel.action_data);
            dateSelector.SetupDifference(newsModel.end_date);

            isEdit = true;
            editingNew = newsModel;
            if(ActionTypeText == null)
            {
                // The creator window is still hidden on the first edit, so its label is looked up
                // among inactive children too.
                ActionTypeText = createButton.GetComponentInChildren<TextMeshProUGUI>(true);
            }
            ActionTypeText.text = "SAVE EDIT";
        }

        public void ResetFields()
        {
            titleInput.text = "";
            bodyInput.text = "";
            imageSelector.ResetFields();
            actionSelector.Reset();
        }
    }
}
