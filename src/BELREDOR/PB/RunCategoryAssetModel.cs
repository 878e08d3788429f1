using BELREDOR.Net.Json;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BELREDOR.PB
{
    /// <summary>
    /// One entry of an LLoopCreatGameObject or an LMenulayout: its asset, and the callbacks that
    /// draw its cell, wire the cell's gestures and report a selection. Replacing Model redraws the
    /// cell already built for it.
    /// </summary>
    public class RunCategoryAssetModel
    {
        private AssetModel model;
        internal UniRxCategoryAssetModel cell;

        public UnityAction<AssetModel, RectTransform> ShowUI;
        public UnityAction<IReactiveProperty<AssetModel>, UIBehaviour> EeventTriggter;
        public UnityAction<AssetModel, RectTransform> OnselectAction;

        public AssetModel Model
        {
            get
            {
                return model;
            }
            set
            {
                model = value;
                if (cell != null)
                {
                    cell.model.Value = value;
                }
            }
        }
    }
}
