/*
 * Sets the alpha of the _Color property on the materials of the first Renderer found on the object
 * or its children, optionally switching each material to fade blending first.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    public static class GameObjectMaterialExtensions
    {
        public static void SetAlbedoAlpha(this GameObject gameObject, float alpha, bool setBlendMode = false)
        {
            Renderer renderer = gameObject.GetComponentInChildren<Renderer>();
            if (renderer != null)
            {
                // renderer.materials yields this renderer's own material instances, so other
                // objects sharing a material keep their alpha. Renderers after the first one found
                // are left untouched.
                foreach (Material mat in renderer.materials)
                {
                    // Materials without _Color are skipped entirely, including the blend mode
                    // change.
                    if (mat.HasProperty("_Color"))
                    {
                        if (setBlendMode)
                        {
                            SetupMaterial.SetBlendMode(mat, SetupMaterial.BlendMode.Fade);
                        }

                        Color color = mat.GetColor("_Color");
                        color.a = alpha;

                        mat.SetColor("_Color", color);
                    }
                }
            }
        }
    }
}
