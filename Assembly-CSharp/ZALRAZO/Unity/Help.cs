/*
 * Stores a note and a color for the inspector; outside the editor the component destroys itself in
 * Awake.
 */
using ZALRAZO.Core.Unity;
using UnityEngine;

namespace ZALRAZO.Unity
{
    [AddComponentMenu("ZALRAZO/Help")]
    public class Help : CoreMonoBehaviour
    {
        [SerializeField]
        [TextArea (3, 10)]
        private string _note;

        [SerializeField]
        private Color _color = Color.green;

        private void Awake()
        {
            if (!Application.isEditor)
                Destroy(this);
        }
    }
}
