/*
 * Holds the projector list that the sibling PJLink and PJLegacy components read through
 * GetComponent.
 */
using ZALRAZO.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Launcher.Cave
{
    public class Projectors : MonoBehaviour
    {
        [Reorderable(reorderable: false)]
        public List<Projector> projectors = new List<Projector>();
    }
}
