/*
 * Button base with an isActive flag that subclasses set in Active and De_Active.
 */
using UnityEngine;
using UnityEngine.UI;
namespace BELREDOR.UI
{
  public abstract class LButtom : Button
  {
    public bool isActive;

    public abstract void Active();

    public abstract void De_Active();
  }
}
