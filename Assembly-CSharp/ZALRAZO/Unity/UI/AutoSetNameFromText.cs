/*
 * Renames a root GameObject from the text of a wrapper component on the same object, cleaned of
 * tags, line breaks, accents and repeated spaces and then passed through a format string. As an
 * async-init participant in the general cleanup family, the component waits one frame and then
 * destroys itself. Any renaming therefore has to happen before then, through SetNameFromText.
 */
#nullable enable
using System.Collections;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils;
using UnityEngine;

namespace ZALRAZO.Unity.UI
{
    public class AutoSetNameFromText : SimpleAsyncInitable
    {
        [Required]
        public GameObject? root;
        public string format = "{0}";

        private ITextMeshProUGUI_Wrapper? _tmPro;
        public ITextMeshProUGUI_Wrapper? tmPro
        {
            get
            {
                if (_tmPro == null)
                {
                    // The lookup is cached only once found; while none exists it is retried on
                    // every access.
                    _tmPro = gameObject.GetComponent<ITextMeshProUGUI_Wrapper>();
                }
                return _tmPro;
            }
        }

        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.GENERAL_CLEANUP;

        public override IEnumerator AsyncInit()
        {
            yield return null;
            // Only this component is destroyed; the root and the text wrapper remain.
            Destroy(this);
            asyncInitDone = true;
        }

        [ContextMenu("Set current GameObject as root")]
        protected void SetCurrentGameObjectAsRoot()
        {
            root = gameObject;
        }

        public void SetNameFromText()
        {
            // Does nothing when root is unset. If no text wrapper is found, the root's current
            // name is cleaned and formatted instead.
            if (root)
            {
                string name = root.name;

                if (tmPro != null)
                {
                    name = tmPro.text;
                }

                //Remove tags, line breaks, accents and double spaces
                name = name.RemoveTags();
                name = name.RemoveLineBreaks();
                name = name.RemoveDiacritics();
                name = name.RemoveMultipleSpaces();
                // With format "Item {0}" and text "<b>Play</b>", the tags are stripped and the
                // result is "Item Play".
                name = string.Format(format, name);

                // The name is assigned only when it differs, so repeated calls with the same text
                // leave the object untouched.
                if (root.name != name)
                {
                    root.name = name;
                }
            }
        }
    }
}
