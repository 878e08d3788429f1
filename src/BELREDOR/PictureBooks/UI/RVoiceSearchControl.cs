/*
 * Couples a hold-to-talk button with a search field. Holding the button records speech, and the
 * recognised text, or text submitted from the field, runs an asset search that refreshes the
 * assets menu. While the button is held, the searchText's parent is hidden and bottomTrans is
 * widened by inputFieldWidth; releasing restores both. The activeSelf checks keep each widen
 * paired with one shrink. Search results arrive in a callback that either rebuilds the menu in
 * search mode or opens an error dialogue.
 */
namespace BELREDOR.PictureBooks.UI
{
    using BELREDOR.Native;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;
    using BELREDOR.PB;

    public class RVoiceSearchControl : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public Text searchText;
        public AssetsMenu assetsMenu;
        public InputField inputField;
        public RectTransform bottomTrans;
        private float inputFieldWidth;
        private void Start()
        {
            // Assigning a new SubmitEvent replaces any listeners set in the Inspector.
            inputField.onEndEdit = GetEndEdit();
            // The extra 30 is added to the field's width, so a field 200 wide widens bottomTrans
            // by 230 when the label is hidden.
            inputFieldWidth = inputField.gameObject.GetComponent<RectTransform>().sizeDelta.x + 30f;
        }

        private InputField.SubmitEvent GetEndEdit()
        {
            InputField.SubmitEvent submitEvent = new InputField.SubmitEvent();
            submitEvent.AddListener((str) => {
                SearchAssets(str);
                // Submitting also hides the label and widens the bar, which the next pointer up
                // reverses.
                if (searchText.transform.parent.gameObject.activeSelf)
                {
                    searchText.transform.parent.gameObject.SetActive(false);
                    bottomTrans.sizeDelta = new Vector2(bottomTrans.sizeDelta.x + inputFieldWidth, bottomTrans.sizeDelta.y);
                }
            });
            return submitEvent;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (searchText.transform.parent.gameObject.activeSelf)
            {
                searchText.transform.parent.gameObject.SetActive(false);
                bottomTrans.sizeDelta = new Vector2(bottomTrans.sizeDelta.x + inputFieldWidth, bottomTrans.sizeDelta.y);
            }
            // The recognition callback both fills the field and runs the search, so the result
            // appears as if it had been typed.
            VoiceRecognizeManager.Instance.StartVoice((string str) => {
                inputField.text = str;
                SearchAssets(str);
            });
            SoundRecordUI.Instance.Show("语音识别中.....");
        }

        private void SearchAssets(string str)
        {
            // Set before the request, so it holds the latest key even if the search fails.
            AssetsMenu.searchKey = str;
            AssetsManager.Search(str, (EnumLoadState state, int count) =>
            {
                switch (state)
                {
                    case EnumLoadState.OK:
                    case EnumLoadState.More:
                        // An empty result still switches the menu to search mode and rebuilds it,
                        // after showing the recommendation dialogue.
                        if (count == 0)
                        {
                            Dialogue.DialogueManager.Instance.OpenDialogue(Dialogue.EnumDialogue.UserRecommend, null);
                            Dialogue.DialogueManager.Instance.ShowDetail(Dialogue.EnumDialogue.UserRecommend, 0, "没有搜索到相关素材");
                        }
                        AssetsMenu.loadAssetsType = AssetsMenu.LoadAssetsType.SearchAssets;
                        assetsMenu.Initialize();
                        break;
                    // Failures leave the menu and loadAssetsType unchanged.
                    case EnumLoadState.Fail:
                    case EnumLoadState.Error:
                        Dialogue.DialogueManager.Instance.OpenDialogue(Dialogue.EnumDialogue.ShowError, null);
                        Dialogue.DialogueManager.Instance.ShowDetail(Dialogue.EnumDialogue.ShowError, -1, "没有搜索到相关素材，请重新输入！");
                        break;
                }
            }, 1);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!searchText.transform.parent.gameObject.activeSelf)
            {
                searchText.transform.parent.gameObject.SetActive(true);
                bottomTrans.sizeDelta = new Vector2(bottomTrans.sizeDelta.x - inputFieldWidth, bottomTrans.sizeDelta.y);
            }
            // Pairs with StartVoice in OnPointerDown.
            VoiceRecognizeManager.Instance.EndVoice();
            SoundRecordUI.Instance.Hide();
        }
    }
}
