/*
 * Pool component for Shader assets, looked up by name through Pool.
 */
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    public class ShaderPool : Pool<Shader>
    {
    }
}
