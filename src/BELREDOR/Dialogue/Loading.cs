/*
 * Dialog type that adds nothing to the base Dialogue behaviour.
 */
using BELREDOR.Misc;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.Dialogue
{
    public class Loading : Dialogue
    {
    }
}
