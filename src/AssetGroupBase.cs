using UnityEngine;

/// <summary>
/// Base of an asset tab's panel group, which the tab opens and closes.
/// </summary>
public abstract class AssetGroupBase : MonoBehaviour
{
    public abstract void OpenUI();

    public abstract void CloseUI();
}
