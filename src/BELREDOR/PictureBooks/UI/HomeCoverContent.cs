/*
 * Runs the cover picker. On first enable it requests two cover lists, category 1 for the static
 * grid and category 2 for the animated grid, and fills each with item prefabs. Each item is given
 * this component. The two preview images, cover and coverChange, are always updated together,
 * either to a still texture or to a GIF URL.
 */
using BELREDOR.Net.Json;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    public class HomeCoverContent : MonoBehaviour
    {
        public GridAndLoop staticCoverGrid;
        public GridAndLoop unStaticCoverGrid;
        public UniGifImage cover;
        public UniGifImage coverChange;
        private bool isInit;

        private void OnEnable()
        {
            // isInit is set as soon as the requests start, not when they succeed, so a failed load
            // is not retried on a later enable.
            if (!isInit)
            {
                InitStaticCover();
                InitUnStaticCover();
                isInit = true;
            }
        }

        private void InitStaticCover()
        {
            HomeServices.GetCover(1, list =>
            {
                //初始化按钮
                for (int i = 0; i < list.Count; i++)
                {
                    var go = Instantiate(Resources.Load<GameObject>("Prefabs/HomeManager/CoverChangeItemPrefab"), staticCoverGrid.transform);
                    go.GetComponent<RCoverItemTrigger>().Intialize(list[i], this);
                }
                // Tells the grid its item count, then enables it so it lays out the new children.
                staticCoverGrid.maxIndex = list.Count;
                staticCoverGrid.enabled = true;
            }, error =>
            {
                //失败
            });
        }

        private void InitUnStaticCover()
        {
            HomeServices.GetCover(2, list =>
            {
                //初始化按钮
                for (int i = 0; i < list.Count; i++)
                {
                    var go = Instantiate(Resources.Load<GameObject>("Prefabs/HomeManager/CoverChangeItemPrefab"), unStaticCoverGrid.transform);
                    go.GetComponent<RCoverItemTrigger>().Intialize(list[i], this);
                }
                unStaticCoverGrid.maxIndex = list.Count;
                unStaticCoverGrid.enabled = true;
            }, error =>
            {
                //失败
            });
        }

        public void ChangeStaticCover(Texture tex)
        {
            // For a still cover, both GIF components are turned off and the same texture goes into
            // each RawImage.
            cover.enabled = false;
            coverChange.enabled = false;
            cover.GetComponent<RawImage>().texture = tex;
            coverChange.GetComponent<RawImage>().texture = tex;
        }

        public void ChangeUnStaticCover(string url)
        {
            // The GIF components are re-enabled before each preview loads the same URL.
            cover.enabled = true;
            coverChange.enabled = true;
            cover.SetGifFromUrl(url);
            coverChange.SetGifFromUrl(url);
        }
    }
}
