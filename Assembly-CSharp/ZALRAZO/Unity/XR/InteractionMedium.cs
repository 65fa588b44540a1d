namespace ZALRAZO.Unity.XR
{
    using System;
    using ZALRAZO.Core.Unity.Validator;
    using UnityEngine;
    using Object = UnityEngine.Object;

    /// <summary>
    /// Base data of an interaction medium with a ray and a pointer renderer.
    /// </summary>
    public abstract class InteractionMedium
    {
        /// <summary>
        /// Whether is enabled or not.
        /// </summary>
        public virtual bool enabled { get; set; } = true;

        /// <summary>
        /// If it is visible or not.
        /// </summary>
        public abstract bool visible { get; set; }

        /// <summary>
        /// The renderer used to change ray color.
        /// </summary>
        [SerializeField, Optional]
        private Renderer _rayRenderer;

        /// <summary>
        /// The renderer used to change pointer color.
        /// </summary>
        [SerializeField, Optional]
        private Renderer _pointerRenderer;

        /// <summary>
        /// The default shader id for the ray's color0.
        /// </summary>
        protected static int RAY_MATERIAL_COLOR_0_ID;

        /// <summary>
        /// The default shader id for the ray's color1.
        /// </summary>
        protected static int RAY_MATERIAL_COLOR_1_ID;

        /// <summary>
        /// The default shader id for the ray's color0 fade.
        /// </summary>
        protected static int RAY_MATERIAL_COLOR_0_FADE_ID;

        /// <summary>
        /// The default shader id for the ray's color1 fade.
        /// </summary>
        protected static int RAY_MATERIAL_COLOR_1_FADE_ID;

        /// <summary>
        /// The default shader id for the pointer's color.
        /// </summary>
        protected static int POINTER_MATERIAL_COLOR_ID;

        /// <summary>
        /// The default shader id for the shader's radial background opacity.
        /// </summary>
        protected static int POINTER_MATERIAL_RADIAL_BACK_OPACITY_ID;

        /// <summary>
        /// The default shader id for the shader's outline width.
        /// </summary>
        protected static int POINTER_MATERIAL_OUTLINE_WIDTH_ID;

        /// <summary>
        /// The default pointer outline size.
        /// </summary>
        private const float __DEFAULT_POINTER_OUTLINE_SIZE = 0.05f;

        /// <summary>
        /// The default pointer max outline size.
        /// </summary>
        private const float __DEFAULT_POINTER_MAX_OUTLINE_SIZE = 0.15f;

        /// <summary>
        /// The ray's color0 default alpha.
        /// </summary>
        private const float __DEFAULT_RAY_COLOR_0_DEFAULT_ALPHA = 0.78f;

        /// <summary>
        /// The ray's color1 default alpha.
        /// </summary>
        private const float __DEFAULT_RAY_COLOR_1_DEFAULT_ALPHA = 0.22f;

        /// <summary>
        /// The shader ID requester.
        /// </summary>
        private static void UpdateShaderIDs()
        {
            // Zero doubles as the "not yet fetched" marker, so each name is looked up once and
            // then cached for all instances.
            if (RAY_MATERIAL_COLOR_0_ID == 0)
            {
                RAY_MATERIAL_COLOR_0_ID = Shader.PropertyToID("_Color0");
            }

            if (RAY_MATERIAL_COLOR_1_ID == 0)
            {
                RAY_MATERIAL_COLOR_1_ID = Shader.PropertyToID("_Color1");
            }

            if (RAY_MATERIAL_COLOR_0_FADE_ID == 0)
            {
                RAY_MATERIAL_COLOR_0_FADE_ID = Shader.PropertyToID("_Color0Fade");
            }

            if (RAY_MATERIAL_COLOR_1_FADE_ID == 0)
            {
                RAY_MATERIAL_COLOR_1_FADE_ID = Shader.PropertyToID("_Color1Fade");
            }

            if (POINTER_MATERIAL_COLOR_ID == 0)
            {
                POINTER_MATERIAL_COLOR_ID = Shader.PropertyToID("_Color");
            }

            if (POINTER_MATERIAL_RADIAL_BACK_OPACITY_ID == 0)
            {
                POINTER_MATERIAL_RADIAL_BACK_OPACITY_ID = Shader.PropertyToID("_RadialGradientBackgroundOpacity");
            }

            if (POINTER_MATERIAL_OUTLINE_WIDTH_ID == 0)
            {
                POINTER_MATERIAL_OUTLINE_WIDTH_ID = Shader.PropertyToID("_OutlineWidth");
            }
        }

        /// <summary>
        /// The pointer's color.
        /// </summary>
        public virtual Color pointerColor
        {
            get
            {
                if (pointerRenderer != null)
                {
                    UpdateShaderIDs();
                    // The second null check repeats the outer one. Reading Renderer.material
                    // creates a per-renderer material instance on first access.
                    return pointerRenderer != null ? pointerRenderer.material.GetColor(POINTER_MATERIAL_COLOR_ID) : Color.white;
                }

                return Color.white;
            }
            set
            {
                if (pointerRenderer != null)
                {
                    UpdateShaderIDs();
                    pointerRenderer.material.SetColor(POINTER_MATERIAL_COLOR_ID, value);
                }
            }
        }

        /// <summary>
        /// The ray's origin color.
        /// </summary>
        public virtual Color originColor
        {
            get
            {
                if (rayRenderer != null)
                {
                    UpdateShaderIDs();
                    // Unlike the pointer getter, this branch checks the material for null before
                    // reading from it.
                    return rayRenderer.material != null ? rayRenderer.material.GetColor(RAY_MATERIAL_COLOR_0_ID) : Color.white;
                }

                return Color.white;
            }
            set
            {
                if (rayRenderer != null)
                {
                    UpdateShaderIDs();
                    rayRenderer.material.SetColor(RAY_MATERIAL_COLOR_0_ID, value);
                }
            }
        }

        /// <summary>
        /// The ray's destination color.
        /// </summary>
        public virtual Color destinationColor
        {
            get
            {
                if (rayRenderer != null)
                {
                    UpdateShaderIDs();
                    return rayRenderer.material != null ? rayRenderer.material.GetColor(RAY_MATERIAL_COLOR_1_ID) : Color.white;
                }

                return Color.white;
            }
            set
            {
                if (rayRenderer != null)
                {
                    UpdateShaderIDs();
                    rayRenderer.material.SetColor(RAY_MATERIAL_COLOR_1_ID, value);
                }
            }
        }

        /// <summary>
        /// The device's highlight color to change.
        /// </summary>
        public virtual Color color
        {
            get
            {
                // Just reads originColor, so the alpha returned is the ray's origin alpha (0.78
                // after a set), not the alpha that was passed in.
                UpdateShaderIDs();
                return originColor;
            }
            set
            {
                UpdateShaderIDs();
                if (rayRenderer != null)
                {
                    // The colour's RGB is kept but the alpha is replaced with fixed values, so the
                    // ray fades from 0.78 at the origin to 0.22 at the destination whatever alpha
                    // was given.
                    originColor = new Color(value.r, value.g, value.b, __DEFAULT_RAY_COLOR_0_DEFAULT_ALPHA);
                    destinationColor = new Color(value.r, value.g, value.b, __DEFAULT_RAY_COLOR_1_DEFAULT_ALPHA);
                }

                if (pointerRenderer != null)
                {
                    // The pointer gets the colour unchanged, including its alpha.
                    pointerColor = value;
                }
            }
        }

        /// <summary>
        /// Gets the ray renderer.
        /// </summary>
        public Renderer rayRenderer
        {
            get
            {
                return _rayRenderer;
            }
        }

        /// <summary>
        /// Gets the pointer renderer.
        /// </summary>
        public Renderer pointerRenderer
        {
            get
            {
                return _pointerRenderer;
            }
        }

        /// <summary>
        /// Animation update. Pulses the fade, opacity and outline shader values of the ray and pointer.
        /// </summary>
        public void Animate()
        {
            UpdateShaderIDs();
            // The absolute value of the sine lies in 0..1 with a period of about 2.09 s (π / 1.5),
            // giving a pulse that never goes negative.
            float sin = Mathf.Abs(Mathf.Sin(1.5f * Time.time));
            // Maps the pulse to 0.5..1, so the origin never fades out completely.
            float color0Fade = sin / 2.0f + 0.5f;
            float color1Fade = sin;
            // Maps the pulse to 0.1..1 so the background stays slightly visible. For example, sin
            // 0.5 gives 0.55.
            float pointerRadialGradientBackgroundOpacity = sin * 0.9f + 0.1f;
            float pointerOutlineWidthSin = Mathf.Sin(2.0f * Time.time);
            float pointerOutlineWidth;
            // On the rising half of the sine the width bounces outward; on the falling half the
            // mirrored bounce, 1 - OutBounce(1 - x), eases back in, so the result stays within
            // 0..1.
            if (pointerOutlineWidthSin > 0.0f)
            {
                pointerOutlineWidth = OutBounce(Mathf.Abs(pointerOutlineWidthSin));
            }
            else
            {
                pointerOutlineWidth = 1 - OutBounce(1 - Mathf.Abs(pointerOutlineWidthSin));
            }

            // The result is scaled to 0.05..0.20. For example, an eased value of 0.5 gives 0.05 +
            // 0.075 = 0.125.
            pointerOutlineWidth = __DEFAULT_POINTER_OUTLINE_SIZE + (pointerOutlineWidth * __DEFAULT_POINTER_MAX_OUTLINE_SIZE);

            if (rayRenderer != null)
            {
                rayRenderer.material.SetFloat(RAY_MATERIAL_COLOR_0_FADE_ID, color0Fade);
                rayRenderer.material.SetFloat(RAY_MATERIAL_COLOR_1_FADE_ID, color1Fade);
            }

            if (pointerRenderer != null)
            {
                pointerRenderer.material.SetFloat(POINTER_MATERIAL_RADIAL_BACK_OPACITY_ID, pointerRadialGradientBackgroundOpacity);
                pointerRenderer.material.SetFloat(POINTER_MATERIAL_OUTLINE_WIDTH_ID, pointerOutlineWidth);
            }
        }

        /// <summary>
        /// Stops the animation and restores the default shader values.
        /// </summary>
        public void StopAnimation()
        {
            UpdateShaderIDs();
            if (rayRenderer != null)
            {
                // A value of 1 is taken as the full, unfaded state, matching the top of the pulse
                // range.
                rayRenderer.material.SetFloat(RAY_MATERIAL_COLOR_0_FADE_ID, 1f);
                rayRenderer.material.SetFloat(RAY_MATERIAL_COLOR_1_FADE_ID, 1f);
            }

            if (pointerRenderer != null)
            {
                pointerRenderer.material.SetFloat(POINTER_MATERIAL_RADIAL_BACK_OPACITY_ID, 1f);
                // Resets to the base width, the bottom of the animated 0.05..0.20 range.
                pointerRenderer.material.SetFloat(POINTER_MATERIAL_OUTLINE_WIDTH_ID, __DEFAULT_POINTER_OUTLINE_SIZE);
            }
        }

        /// <summary>
        /// A bounce easing interpolation.
        /// </summary>
        /// <param name="x">The animation value.</param>
        /// <returns>The bounce value.</returns>
        private static float OutBounce(float x)
        {
            // The input is split into four segments at 1/2.75, 2/2.75 and 2.5/2.75; each is a
            // parabola, and together they run from 0 at x=0 to 1 at x=1.
            if (x < (1.0f / 2.75f))
            {
                return 7.5625f * x * x;
            }
            else if (x < (2.0f / 2.75f))
            {
                // The assignment inside the expression shifts x to the segment's centre before
                // squaring; the product (7.5625 * x') * x then uses the shifted x.
                return (7.5625f * (x -= (1.5f / 2.75f)) * x) + 0.75f;
            }
            else if (x < (2.5 / 2.75))
            {
                // This comparison is done in double, not float; it matches the float boundary
                // closely enough to select the same branch.
                return (7.5625f * (x -= (2.125f / 2.75f)) * x) + 0.9375f;
            }
            else
            {
                return (7.5625f * (x -= (2.625f / 2.75f)) * x) + 0.984375f;
            }
        }
    }
}
