/*
 * Pool component for ScriptableObject assets, looked up by name through Pool.
 */
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    public class ScriptableObjectPool : Pool<ScriptableObject>
    {
    }
}
