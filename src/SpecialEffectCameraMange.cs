using System.Collections.Generic;
using BELREDOR.Misc;
using UnityEngine;

/// <summary>
/// Lens effects on the camera: the camera image is drawn through the material of the lens type
/// that is on, or passed through when none is.
/// </summary>
public class SpecialEffectCameraMange : Singleton<SpecialEffectCameraMange>
{
    public List<Material> lensMaterials = new List<Material>();

    /// <summary>
    /// -1 when no lens effect is on.
    /// </summary>
    public int LensType { get; private set; } = -1;

    public void SetSpecialEffect(int lensType)
    {
        LensType = lensType;
    }

    public void StopSpecialEffect(int lensType)
    {
        if (LensType == lensType)
        {
            LensType = -1;
        }
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (LensType >= 0 && LensType < lensMaterials.Count)
        {
            Graphics.Blit(source, destination, lensMaterials[LensType]);
        }
        else
        {
            Graphics.Blit(source, destination);
        }
    }
}
