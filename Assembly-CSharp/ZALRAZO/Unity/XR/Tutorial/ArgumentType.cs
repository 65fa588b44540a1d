/*
 * Tags a tutorial argument as a button identifier or anything else.
 */
using ZALRAZO.Unity.XR.UI;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Tutorial
{
    public enum ArgumentType
    {
        buttonID,
        other
    }
}
