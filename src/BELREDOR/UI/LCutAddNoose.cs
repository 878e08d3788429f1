/*
 * Tool base in which Open and Close do nothing and Save returns null unless overridden.
 */
using UnityEngine;
namespace BELREDOR.UI
{
  public class LCutAddNoose : MonoBehaviour
  {
    public virtual void Open()
    {
    }

    public virtual void Close()
    {
    }

    public virtual Texture2D Save()
    {
      return null;
    }
  }
}
