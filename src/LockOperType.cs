/*
 * Declares a two-value enum, ChangeUI and OverLook, with no behavior attached.
 */
using UnityEngine;

public enum LockOperType
{
    ChangeUI,
    OverLook
}
