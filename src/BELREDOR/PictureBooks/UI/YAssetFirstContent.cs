using System.Collections.Generic;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using UnityEngine;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// First theme level: one YBgFirstTheme tab per top theme category. Choosing a tab keeps it as
    /// ConstValues.SelectedFirstThemeId and loads the second level under it; when the tabs are
    /// built, the remembered one (or else the first) is chosen.
    /// </summary>
    public class YAssetFirstContent : MonoBehaviour
    {
        private const string prefabName = "Prefabs/Theme/Asset_FirstTheme";
        public RectTransform content;
        [SerializeField]
        private YAssetSedContent sedContent;

        private void Start()
        {
            LoadThemeFirst();
        }

        internal void LoadThemeFirst()
        {
            AssetsManager.LoadCategory(EnumAssetType.Theme, 1, (state, count) =>
            {
                if ((int)state < 0)
                {
                    return;
                }
                List<CategoryAssetModel> models = AssetsManager.GetCategory(EnumAssetType.Theme, 1).data;
                bool remembered = models.Exists(model => model.category_id == ConstValues.SelectedFirstThemeId);
                for (int i = 0; i < models.Count; i++)
                {
                    YBgFirstTheme item = OMUtil.CreateGameObject<YBgFirstTheme>(prefabName, Vector3.zero, Quaternion.identity, content);
                    item.Initialize(models[i]);
                    bool isOn = remembered ? models[i].category_id == ConstValues.SelectedFirstThemeId : i == 0;
                    item.InitItem(models[i].thum_url, OnSelect, isOn);
                }
            });
        }

        private void OnSelect(CategoryAssetModel model)
        {
            ConstValues.SelectedFirstThemeId = model.category_id;
            sedContent.LoadThemeSed();
        }
    }
}
