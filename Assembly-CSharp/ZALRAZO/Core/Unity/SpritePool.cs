/*
 * Pool component for Sprite assets, looked up by name through Pool.
 */
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    public class SpritePool : Pool<Sprite>
    {
    }
}
