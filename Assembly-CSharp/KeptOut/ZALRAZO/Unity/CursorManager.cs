/*
 * Swaps the hardware cursor every frame to show whether the UI element focused by the standalone
 * input module can be clicked. Awake registers with the async initializer, and Update does nothing
 * until AsyncInit has yielded once and set asyncInitDone. The focused object is read by reflection
 * from a non-public field. The cursor texture is then chosen from the object's own Selectable,
 * else a parent's, else the default.
 */
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity
{
    public class CursorManager : MonoBehaviour, IAsyncInitable
    {
        [SerializeField]
        private Texture2D _defaultCursor;
        [SerializeField]
        private Texture2D _defaultClickableCursor;
        [SerializeField]
        private Texture2D _defaultNotClickableCursor;
        private EventSystem _system;
        private StandaloneInputModule _inputModule;
        private FieldInfo m_CurrentFocusedGameObjectField;

        #region IAsyncInitable implementation

        public bool   asyncInitDone   { get; private set; }
        public string asyncInitFamily => "005_XR_COMPONENTS";

        #endregion

        #region API

        public virtual void Awake()
        {
            AsyncInitializerManager.Register(this, 1, null);
            // The field is looked up once here and reused every frame; the flags match both public
            // and non-public declarations.
            m_CurrentFocusedGameObjectField = typeof(StandaloneInputModule).GetField("m_CurrentFocusedGameObject", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        public virtual void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
        }

        public virtual IEnumerator AsyncInit()
        {
            yield return null;
            asyncInitDone = true;
        }

        private void Update()
        {
            if (!asyncInitDone)
            {
                return;
            }

            // The event system is fetched lazily because it may not exist yet at startup. The
            // input module is resolved only in the frame the event system is first found, so if
            // that module is not a StandaloneInputModule, _inputModule stays null until the cached
            // event system is destroyed.
            if (_system == null)
            {
                _system = EventSystem.current;
                if (_system != null)
                {
                    _inputModule = _system.currentInputModule as StandaloneInputModule;
                }
            }
            if (_system != null && _inputModule != null)
            {
                var obj = m_CurrentFocusedGameObjectField.GetValue(_inputModule) as GameObject;
                if (obj != null)
                {
                    var selectable = obj.GetComponent<Selectable>();
                    if (selectable == null)
                    {
                        // A Selectable on the object itself takes precedence; otherwise the
                        // nearest one up the hierarchy decides, e.g. a Text child inside a Button
                        // follows the Button's state.
                        selectable = obj.GetComponentInParent<Selectable>();
                        if (selectable == null)
                        {
                            // Vector2.zero puts the hotspot at the texture's top-left corner.
                            Cursor.SetCursor(_defaultCursor, Vector2.zero, CursorMode.Auto);
                            return;
                        }

                        if (selectable.enabled && selectable.interactable)
                        {
                            Cursor.SetCursor(_defaultClickableCursor, Vector2.zero, CursorMode.Auto);
                            return;
                        }
                        else
                        {
                            Cursor.SetCursor(_defaultNotClickableCursor, Vector2.zero, CursorMode.Auto);
                            return;
                        }
                    }

                    if (selectable.enabled && selectable.interactable)
                    {
                        Cursor.SetCursor(_defaultClickableCursor, Vector2.zero, CursorMode.Auto);
                        return;
                    }
                    else
                    {
                        Cursor.SetCursor(_defaultNotClickableCursor, Vector2.zero, CursorMode.Auto);
                        return;
                    }
                }
                else
                {
                    Cursor.SetCursor(_defaultCursor, Vector2.zero, CursorMode.Auto);
                }
            }
        }

        #endregion
    }
}
