/*
 * Wraps an AssetModel in a ReactiveProperty that notifies subscribers when it changes.
 */
using BELREDOR.Net.Json;
using UniRx;

public class UniRxCategoryAssetModel
{
    public IReactiveProperty<AssetModel> model;

    public UniRxCategoryAssetModel(AssetModel tmpModel)
    {
        model = new ReactiveProperty<AssetModel>(tmpModel);
    }
}
