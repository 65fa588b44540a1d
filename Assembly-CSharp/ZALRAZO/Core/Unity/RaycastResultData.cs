/*
 * Abstract base that carries a settable RaycastHit for derived result types.
 */
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    public abstract class RaycastResultData
    {
        public RaycastHit currentHit { get; set; }
    }
}
