using System.Collections.Generic;
using BELREDOR.Net.Json;
using BELREDOR.Service;
using DG.Tweening;
using UnityEngine;

namespace BELREDOR.UI
{
    /// <summary>
    /// The home page's banner strip: one RADTrigger per banner of HomeServices.HomeBanner, placed
    /// side by side one strip width apart with one of them in view. MoveLeft and MoveRight slide
    /// the strip on by one banner, round from the last to the first. height is the strip's
    /// height, which the home content moves by when it rises over the strip.
    /// </summary>
    public class RHomeADControl : MonoBehaviour
    {
        public static float height;

        public RADTrigger bannerPrefab;
        [SerializeField]
        private float moveTime = 0.3f;

        private readonly List<RectTransform> banners = new List<RectTransform>();
        private int current;

        public bool IsMove { get; private set; }

        private void Awake()
        {
            height = ((RectTransform)transform).rect.height;
        }

        private void Start()
        {
            HomeServices.HomeBanner(list =>
            {
                foreach (BannerModel model in list)
                {
                    RADTrigger banner = Instantiate(bannerPrefab, transform);
                    banners.Add((RectTransform)banner.transform);
                    banner.Initlize(model);
                }
                float width = ((RectTransform)transform).rect.width;
                for (int i = 0; i < banners.Count; i++)
                {
                    banners[i].anchoredPosition = new Vector2(i * width, 0f);
                }
            }, error => Debug.LogWarning("Banner: " + error));
        }

        public void MoveLeft()
        {
            Move(current + 1);
        }

        public void MoveRight()
        {
            Move(current - 1);
        }

        private void Move(int index)
        {
            if (banners.Count < 2)
            {
                return;
            }
            current = (index + banners.Count) % banners.Count;
            IsMove = true;
            float width = ((RectTransform)transform).rect.width;
            for (int i = 0; i < banners.Count; i++)
            {
                Tweener tweener = banners[i].DOAnchorPosX((i - current) * width, moveTime);
                if (i == 0)
                {
                    tweener.OnComplete(() => IsMove = false);
                }
            }
        }
    }
}
