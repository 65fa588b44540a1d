/*
 * Pool component for prefab GameObjects, looked up by name through Pool.
 */
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    public class PrefabPool : Pool<GameObject>
    {
    }
}
