/*
 * Places an edit button just past the end of the parent InputField's text so the user can rename
 * the current courseware in place. Clicking the button enables the field and records the starting
 * text. Ending the edit sends the new name through HomeServices.EditCoverName for
 * HomeServices.CurrentCM. On success the name is copied to anotherTitle; on failure the old text
 * is restored and an error dialogue is shown.
 */
using BELREDOR.Dialogue;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI {
    public class HomeTextEdit : MonoBehaviour {

        private InputField input;
        private Button editBtn;

        private string startName;

        public InputField anotherTitle;

        private Vector3 startPos;

        private bool isInit = false;

        private void OnEnable() {
            // Listeners are wired only on the first enable, because AddListener on a later enable
            // would stack a second copy of each handler.
            if (isInit) return;
            isInit = true;

            input = GetComponentInParent<InputField>();
            editBtn = GetComponent<Button>();
            startPos = editBtn.transform.localPosition;
            // The button shifts right by half the font size for each character after the first:
            // five characters at size 20 move it 4 × 10 = 40 units.
            editBtn.transform.localPosition +=
                Vector3.right * (input.text.Length - 1) * (input.textComponent.fontSize / 2f);

            editBtn.onClick.AddListener(delegate {
                input.enabled = true;
                startName = input.text;
                input.ActivateInputField();
            });

            input.onEndEdit.AddListener(delegate (string str) {
                // Leaving the text unchanged sends no request.
                if (startName.Equals(str)) return;
                if (HomeServices.CurrentCM != null) {
                    HomeServices.EditCoverName(
                        HomeServices.CurrentCM.courseware_id,
                        str,
                        delegate (int code, string result) {
                            if (code == 0) {
                                anotherTitle.text = str;
                            }
                            else {
                                input.text = startName;
                                DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError);
                                DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "课件名称更改失败" + result);
                                Debug.LogWarning("课件名称更改失败" + result);
                            }
                        });
                }
                // The field is disabled at once, before the server answers.
                input.enabled = false;
            });

            input.onValueChanged.AddListener(delegate (string str) {
                // The offset is rebuilt from startPos each time, so repeated edits do not pile up
                // shifts.
                editBtn.transform.localPosition = startPos +
                 Vector3.right * (input.text.Length - 1) * (input.textComponent.fontSize / 2f);
            });

            input.enabled = false;
        }
    }
}
