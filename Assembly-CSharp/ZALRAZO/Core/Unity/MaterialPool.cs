/*
 * Pool component for Material assets, looked up by name through Pool.
 */
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    public class MaterialPool : Pool<Material>
    {

    }
}
