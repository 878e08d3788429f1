/*
 * Shows one effect in EffectsMenu and switches that effect on or off when its ItemIconTrigger
 * reports a selection. hasActived holds the state, and RefreshUI shows it by dimming the picture
 * and name to alpha 0.2. Turning one item on first closes every other active item in
 * EffectsMenu.itemList, so the new effect replaces the old one.
 */
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    public class EffectItem : MonoBehaviour, IIconItem
    {
        public EffectModel effectModel;

        public RawImage image;
        public Text effectName;
        public bool hasActived = false;

        public void Initialize(EffectModel model, ScrollRect scrollRect)
        {
            effectModel = model;
            var button = GetComponent<ItemIconTrigger>();
            BELREDOR.Net.Http.HttpHelper.LoadTexture(
                model.thum_url,
                (tex) =>
                {
                    this.image.texture = tex;
                    // Must come before RefreshUI, since white resets alpha to 1 and would undo the
                    // dimming.
                    this.image.color = Color.white;
                    this.effectName.text = model.name;
                    RefreshUI(effectModel.effect_id == BELREDOR.Service.EffectServices.activeEffectID);
                }, (err) =>
                {
                    Debug.LogWarning("图片加载失败！");
                });

            button.Intialize(scrollRect, OnSelected);

        }


        public void OnSelected(Vector3 pos, Texture t2d)
        {
            if (hasActived)
            {
                BELREDOR.Service.EffectServices.CloseEffect(effectModel,true);
            }
            else
            {
                // Needs EffectsMenu.itemList to be filled.
                for (int i = 0; i < EffectsMenu.itemList.Count; i++)
                {
                    if (EffectsMenu.itemList[i].hasActived)
                    {
                        BELREDOR.Service.EffectServices.CloseEffect(EffectsMenu.itemList[i].effectModel, true);
                        EffectsMenu.itemList[i].RefreshUI(false);
                    }
                }
                BELREDOR.Service.EffectServices.SetEffect(effectModel);
            }

            // hasActived still holds the old state here, so this flips it.
            RefreshUI(!hasActived);
        }

        public void RefreshUI(bool active)
        {
            hasActived = active;
            Color color = image.color;
            color.a = active ? 0.2f : 1f;
            image.color = color;
            color = effectName.color;
            color.a = active ? 0.2f : 1f;
            effectName.color = color;
        }
    }
}
