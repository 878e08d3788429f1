/*
 * Drives one asset tile in a scrolling category list: it loads the asset's thumbnail and name and
 * passes its gestures through its CategoryThreeItemTrigger. A drop or click reported by the
 * trigger adds the tile's model to LElementManage at the reported position. A long press either
 * opens the login page or shows the shared Asset_Collect popup in its collect or uncollect form,
 * and a click on that popup goes back to the callback given to Intialize, with this tile as
 * argument. Intialize must run before any gesture, since it wires the trigger and stores the asset
 * type and callback; Release clears the model so a load still in flight leaves the tile alone.
 */
using DG.Tweening;
using BELREDOR.Misc;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;



namespace BELREDOR.PB
{
    public class CategoryThreeItem : MonoBehaviour
    {
        [SerializeField]
        private RawImage rawImage;
        public CategoryAssetModel model;

        [SerializeField]
        private CategoryThreeItemTrigger trigger;
        /// <summary>
        /// Shared popup that each long press sets up again; its OnClick is replaced every time, so
        /// only the last tile to show it receives the click.
        /// </summary>
        public Asset_Collect asset_Collect;
        /// <summary>
        /// Set by Intialize; picks which popup form OnLongCkick shows, and any value other than
        /// Theme, Category or User shows nothing.
        /// </summary>
        EnumAssetType enumAssetType;

        public Text nameText;
        UnityAction<CategoryThreeItem> Asset_CollectOnclick_Action;
        public Texture Asset_Collect;
        public Color Asset_Collect_Color;
        public Texture Asset_Collected;
        public Color Asset_Collected_Color;
        public void Intialize(ScrollRect scroll,

           BELREDOR.Net.Json.CategoryAssetModel categoryAssetModel,
            EnumAssetType enumAssetType,
            UnityAction<CategoryThreeItem> asset_CollectOnclick,
            CategoryDrag categoryDrag = null
            )
        {
            // Resets the tint before the new thumbnail loads, so a tile set up again does not keep
            // a colour from its last use.
            rawImage.color = Color.white;
            InitDate(categoryAssetModel);
            this.enumAssetType = enumAssetType;
            // OnSelected receives drops and clicks, OnLongCkick receives long presses;
            // categoryDrag may be null.
            trigger.Intialize(scroll, OnSelected, OnLongCkick, categoryDrag);
            Asset_CollectOnclick_Action = asset_CollectOnclick;
            nameText.text = categoryAssetModel.name;
        }

        public void OnSelected(Vector3 pos, Texture t2d)
        {
            SingletonNotMono<LElementManage>.Instance.AddElement(this.model, pos, t2d);
        }

        public void Release()
        {
            rawImage.texture = null;
            this.model = null;
        }
        /// <summary>
        /// 点击收藏
        /// </summary>
        public void AssetCollectShowUI()
        {

            // Clearing before adding leaves exactly one handler, however many long presses came
            // before.
            asset_Collect.OnClick = null;
            asset_Collect.OnClick += Asset_CollectedOnclick;
            asset_Collect.rawImage.texture = Asset_Collect;
            asset_Collect.titleText.text = "点击收藏";
            asset_Collect.ShowUI();
        }
        /// <summary>
        /// 点击取消
        /// </summary>
        public void AssetCollectedShowUI()
        {
            asset_Collect.OnClick = null;
            asset_Collect.OnClick += Asset_CollectedOnclick;
            asset_Collect.rawImage.texture = Asset_Collected;
            asset_Collect.titleText.text = "取消收藏";
            asset_Collect.ShowUI();
        }
        public void Asset_CollectedOnclick()
        {
            Asset_CollectOnclick_Action?.Invoke(this);
        }
        public void OnLongCkick()
        {
            // Without a login only the login page opens; the popup waits for a later long press.
            if (!BELREDOR.Service.UserServices.IsLogin)
            {
                BELREDOR.Misc.Singleton<BELREDOR.PB.HomeManager>.Instance.OpenLoginPage();
            }
            else
            {
                if (RPersonalAssetsMenu.Instance == null)
                {
                    // Starts loading the user's collected material only while no
                    // RPersonalAssetsMenu exists; the empty callback ignores the result.
                    AssetsManager.LoadUserCollectMaterial(
                       BELREDOR.Service.UserServices.UserId,
                       (state, count) => { },
                       1);
                }
                switch (enumAssetType)
                {
                    // Theme and Category assets offer to collect; User assets offer to remove from
                    // the collection.
                    case EnumAssetType.Theme:
                    case EnumAssetType.Category:
                        AssetCollectShowUI();
                        break;
                    case EnumAssetType.User:
                        AssetCollectedShowUI();
                        break;
                    default:
                        break;
                }
            }
        }
        void OnLogin(bool isLogin)
        {

            if (isLogin)
            {
                UnityEngine.GameObject.Find("ShareCanvas").transform.GetChild(0).gameObject.SetActive(false);
                if (RPersonalAssetsMenu.Instance == null)
                {
                    AssetsManager.LoadUserCollectMaterial(
                       BELREDOR.Service.UserServices.UserId,
                       (state, count) => { },
                       1);
                }
            }
            else
            {
                Debug.LogWarning("取消登录，或者登录失败");
            }

        }
        public void InitDate(CategoryAssetModel categoryAssetModel)
        {
            // Assigned before the load starts so the callbacks below can compare against it;
            // Release sets it to null.
            model = categoryAssetModel;


            BELREDOR.Net.Http.HttpHelper.LoadTexture(
                model.thum_url,
                   (tex) =>
                   {
                       // A tile released or reused for another asset before this load ends keeps
                       // what it shows now.
                       if (model != categoryAssetModel)
                       {
                           return;
                       }
                       rawImage.texture = tex;
                       rawImage.SetNativeSize();
                       nameText.text = categoryAssetModel.name;
                   },
                   (err) =>
                   {
                       Debug.LogWarning("图片加载失败！");
                       // The warning is logged for every failed load, but the default texture only
                       // goes onto a tile still showing this asset.
                       if (model != categoryAssetModel)
                       {
                           return;
                       }
                       rawImage.texture = ConstValues.DefaultTexture;
                   });
        }
    }
}
