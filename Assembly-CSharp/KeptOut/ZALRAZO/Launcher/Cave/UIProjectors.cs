/*
 * Start empties the container, then instantiates the prefab once for each entry in
 * projectors.projectors and hands that Projector to the copy's UIProjector component, so the
 * prefab must carry one.
 */
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Launcher.Cave
{
    public class UIProjectors : MonoBehaviour
    {
        [Required] public GameObject prefab;
        [Required] public Projectors projectors;
        [Required] public RectTransform container;

        void Start()
        {
            container.DestroyChildren();
            foreach (Projector projector in projectors.projectors)
                prefab.gameObject.InstantiateTo(container).GetComponent<UIProjector>().projector = projector;
        }
    }
}
