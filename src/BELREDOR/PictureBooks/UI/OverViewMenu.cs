/*
 * Pops up a strip of numbered page thumbnails copied from LeftPageLayoutMenu's children. Opening
 * slides the menu in and starts LoadPageIcon, which builds one icon per frame off to the right and
 * then tweens each into its slot 0.1 s apart. Closing waits for loadFinshed, slides the menu up,
 * and destroys the icons when the slide ends.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using BELREDOR.Misc;
using BELREDOR.PB;
using DG.Tweening.Plugins.Options;
using System.Linq;

namespace BELREDOR.PictureBooks.UI
{
    public class OverViewMenu : PopMenu
    {
        /// <summary>
        /// Loaded from Resources once and reused on later openings.
        /// </summary>
        private GameObject prefeb;
        [SerializeField]
        private RectTransform contentRect;
        [SerializeField]
        private ScrollRect scrollRect;

        private List<Transform> pageList = new List<Transform>();
        /// <summary>
        /// False while icons are being built, so CloseMenu waits and does not destroy a half-built
        /// list.
        /// </summary>
        private bool loadFinshed = false;

        /// <summary>
        /// LpageCtrl is told at once, while the menu's own close runs after any loading finishes.
        /// </summary>
        public override void OnCloseMenu()
        {
            StartCoroutine(CloseMenu());
            LpageCtrl.Instance.CloseOverViewMenu();
        }

        public override void OnOpenMenu()
        {
            base.OnOpenMenu();
            Bottom.Instance.TurnOut();
            LpageCtrl.Instance.OpenOverViewMenu();

            MRectTransform.DOAnchorPosY(0, 0.2f);

            StartCoroutine(LoadPageIcon());
        }

        IEnumerator LoadPageIcon()
        {
            loadFinshed = false;
            if (!prefeb)
            {
                prefeb = Resources.Load("Prefabs/Top/top_page_icon") as GameObject;
            }

            // pageList briefly points at LeftPageLayoutMenu's own list. It is replaced with a new
            // list before icons are added, so icons never enter that list and are never destroyed
            // from it.
            pageList = LeftPageLayoutMenu.Instance.ChildList;
            if (pageList.Count == 0)
            {
                loadFinshed = true;
                yield break;
            }

            List<FilletImage> textures = new List<FilletImage>();
            for (int i = 0; i < pageList.Count; i++)
            {
                textures.Add(pageList[i].GetComponent<FilletImage>());
            }

            pageList = new List<Transform>();

            // With ZoomRatio 1, slots are 288 wide with 18 spacing and centred 306 apart, at x
            // 162, 468, 774 and so on.
            var spaing = 18 * ConstValues.ZoomRatio;
            Vector2 primarySize = new Vector2(288, 162);
            Vector2 size = primarySize * ConstValues.ZoomRatio;
            var localPosY = 14 * ConstValues.ZoomRatio;
            var parentWidth = 1550 * ConstValues.ZoomRatio;
            List<Vector3> localPosList = new List<Vector3>();
            localPosList.Add(new Vector3(spaing + size.x * 0.5f, localPosY, 0));
            for (int i = 1; i < textures.Count; i++)
            {
                localPosList.Add(localPosList[i - 1] + new Vector3(spaing + size.x, 0, 0));
            }

            // The viewport is as wide as the content, up to 1550 scaled: 3 pages give 918, while 6
            // pages give 1836 and are cut to 1550.
            contentRect.sizeDelta = new Vector2((size.x + spaing) * textures.Count, contentRect.sizeDelta.y);

            RectTransform parentRect = contentRect.parent.transform as RectTransform;
            if (contentRect.rect.width < parentWidth)
            {
                parentRect.sizeDelta = new Vector2(contentRect.rect.width, parentRect.sizeDelta.y);
            }
            else
            {
                parentRect.sizeDelta = new Vector2(parentWidth, parentRect.sizeDelta.y);
            }
            contentRect.localPosition = new Vector3(-parentRect.rect.width * 0.5f, 0, 0);

            // Every icon starts one viewport plus one icon width right of the first slot, e.g. 162
            // + 918 + 288 = 1368 for 3 pages, and slides in from there.
            Vector3 localposStart = localPosList[0];
            localposStart.x += parentRect.rect.width + size.x;

            for (int i = 0; i < textures.Count; i++)
            {
                GameObject g = Instantiate(prefeb);
                RectTransform rect = g.GetComponent<RectTransform>();
                // The page's texture and uv are shared by reference, not duplicated.
                rect.GetComponent<FilletImage>().texture = textures[i].texture;
                rect.GetComponent<FilletImage>().uv = textures[i].uv;

                rect.SetParent(contentRect);
                rect.sizeDelta = size;
                rect.localScale = Vector3.one;
                rect.localPosition = localposStart;
                rect.GetComponentInChildren<Text>().text = (i + 1).ToString();
                rect.ResetChildren(ConstValues.ZoomRatio);
                pageList.Add(rect);
                LUtil.GetComment<TopPageIconTrigger>(g).Init(textures[i].gameObject, scrollRect);

                yield return null;
            }
            yield return new WaitForSeconds(0.2f);
            for (int i = 0; i < localPosList.Count; i++)
            {
                pageList[i].DOLocalMove(localPosList[i], 0.4f);
                yield return new WaitForSeconds(0.1f);
            }
            loadFinshed = true;
        }

        IEnumerator CloseMenu()
        {
            while (!loadFinshed)
            {
                yield return null;
            }

            Bottom.Instance.TurnIn();
            // Icons are destroyed only after the slide-out completes, while base.OnCloseMenu runs
            // without waiting for it.
            MRectTransform.DOAnchorPosY(MRectTransform.rect.height, 0.2f).OnComplete(()=> {
                for (int i = pageList.Count - 1; i >= 0; i--)
                {
                    // Only the reference to the shared page texture is cleared; the texture itself
                    // is left alone.
                    pageList[i].GetComponent<FilletImage>().texture = null;
                    UnityEngine.GameObject.Destroy(pageList[i].gameObject);
                }
                pageList.Clear();
            });
            base.OnCloseMenu();
        }
    }
}
