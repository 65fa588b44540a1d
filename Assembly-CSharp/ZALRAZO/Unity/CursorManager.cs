/*
 * Chooses the mouse cursor texture from what the pointer is over in the UI. Init creates the
 * single instance, whose constructor starts an async load of every texture labelled "cursor" and
 * sorts them by name into default, click and locked cursors. ProcessCursor is then called
 * repeatedly: it caches the current EventSystem and its input module, and once loading has
 * finished it reads the pointer's current raycast and looks for a Selectable on the hit object or
 * its parents. It then sets the matching cursor. Callers can read the shared loading state through
 * the static loading property.
 */
#nullable enable
using System;
using System.Reflection;
using System.Collections.Generic;
using ZALRAZO.Core.Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;

namespace ZALRAZO.Unity
{
    public class CursorManager
    {
        public enum LoadingState : byte
        {
            notLoaded = 0,
            loading = 1,
            loaded = 2,
        }

        /// <summary>
        /// Touching this before Init only calls ProcessCursor, which does nothing without an
        /// instance, so notLoaded is reported until then.
        /// </summary>
        public static LoadingState loading
        {
            get
            {
                if (_instance == null) { ProcessCursor(); }
                return _instance == null ? LoadingState.notLoaded : _instance._loading;
            }
        }

        /// <summary>
        /// Set only by Init; ProcessCursor and the loading property do nothing with the cursor
        /// while it is null.
        /// </summary>
        private static CursorManager _instance;

        private EventSystem _system;

        private InputSystemUIInputModule _inputModule;
        private BaseInputModule _baseInputModule;

        private Texture2D _defaultCursor;
        private Texture2D _uiClickCursor;
        private Texture2D _lockedCursor;

        /// <summary>
        /// Reflected handle to PointerInputModule's non-public GetPointerData, used when the active
        /// module is neither the Input System module nor carries an ICustomInputModule.
        /// </summary>
        private MethodInfo _mInfo;

        private LoadingState _loading;

        public static void Init()
        {
            _instance = new CursorManager();
        }

        private CursorManager()
        {
            // InitAsync is async void, so the constructor returns before the textures arrive and
            // callers see the loading state until the await completes.
            InitAsync();
        }

        private async void InitAsync()
        {
            // Null if the method is not found, in which case the reflection branch in
            // ProcessCursorInternal gets no pointer data and the default cursor is kept.
            _mInfo = typeof(PointerInputModule).GetMethod("GetPointerData", BindingFlags.NonPublic | BindingFlags.Instance);
            // Set before the first await, so the restart check in ProcessCursorInternal does not
            // start a second load while this one is running.
            _loading = LoadingState.loading;

            List<Texture2D> cursors = new List<Texture2D>(10);
            try
            {
                await AddressablesUtils.LoadAllAddressablesWithLabelAsync<Texture2D>("cursor", result => cursors.Add(result), null);
            }
            catch (Exception ex)
            {
                // A failed load is only logged; the state still becomes loaded, with whatever
                // textures were added before the failure.
                Debug.LogException(ex);
            }

            // Names are compared case-insensitively, a texture matching none of the three names is
            // ignored, and when two share a name the later one wins. A cursor that is not found
            // stays null.
            _loading = LoadingState.loaded;
            for (int i = 0; i < cursors.Count; i++)
            {
                if (cursors[i].name.Equals("defaultcursor", StringComparison.OrdinalIgnoreCase))
                {
                    _defaultCursor = cursors[i];
                }
                else if (cursors[i].name.Equals("uicursor", StringComparison.OrdinalIgnoreCase))
                {
                    _uiClickCursor = cursors[i];
                }
                else if (cursors[i].name.Equals("lockedcursor", StringComparison.OrdinalIgnoreCase))
                {
                    _lockedCursor = cursors[i];
                }
            }

            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            // The hotspot is the texture's top-left corner.
            Cursor.SetCursor(_defaultCursor, Vector2.zero, CursorMode.Auto);
        }

        public static void ProcessCursor()
        {
            _instance?.ProcessCursorInternal();
        }

        private void ProcessCursorInternal()
        {
            if (_defaultCursor == null && _loading == LoadingState.notLoaded) { InitAsync(); }

            // EventSystem.current is looked up on each call until one exists. It is then cached
            // with its input module, and a later module change is not read again.
            if (_system == null)
            {
                _system = EventSystem.current;
                if (_system != null)
                {
                    _baseInputModule = _system.currentInputModule;
                    _inputModule = _baseInputModule as InputSystemUIInputModule;
                }
            }

            if (_loading == LoadingState.loaded)
            {
                Texture2D currentCursor = _defaultCursor;

                if (_system != null)
                {
                    bool pointerFound = false;
                    RaycastResult raycast = new RaycastResult();
                    // This branch handles only non-Input-System pointer modules. It prefers an
                    // ICustomInputModule on the same object and otherwise falls back to the
                    // reflected method.
                    if (_inputModule == null && _baseInputModule != null)
                    {
                        if (_baseInputModule is PointerInputModule pim)
                        {
                            if (pim.TryGetComponent<ICustomInputModule>(out ICustomInputModule customInputModule))
                            {
                                // The final false means no pointer data is created for a mouse
                                // pointer the module has not seen yet, so pd can be null.
                                customInputModule.GetPointerEventData(PointerInputModule.kMouseLeftId, out PointerEventData pd, false);

                                if (pd != null)
                                {
                                    if (pd.pointerCurrentRaycast.gameObject != null)
                                    {
                                        pointerFound = true;
                                        raycast = pd.pointerCurrentRaycast;
                                    }
                                }
                            }
                            else
                            {
                                // Reflection writes the out argument back into the array, which is
                                // why the result is read from param[1] after Invoke.
                                object[] param = { PointerInputModule.kMouseLeftId, null, false };
                                _mInfo?.Invoke(pim, param);

                                PointerEventData pointerData = param[1] as PointerEventData;
                                if (pointerData != null)
                                {
                                    if (pointerData.pointerCurrentRaycast.gameObject != null)
                                    {
                                        pointerFound = true;
                                        raycast = pointerData.pointerCurrentRaycast;
                                    }
                                }
                            }
                        }
                    }

                    if (_inputModule != null)
                    {
                        // For the Input System module, the last raycast of pointer 0 is the only
                        // source used.
                        raycast = _inputModule.GetLastRaycastResult(0);
                        if (raycast.gameObject != null)
                        {
                            pointerFound = true;
                        }
                    }

                    // A Selectable on the hit object itself gives the click cursor when enabled
                    // and interactable, and the locked cursor otherwise. If the object has none,
                    // the nearest parent Selectable decides. If there is no Selectable at all, the
                    // default cursor stays.
                    if (pointerFound)
                    {
                        if (!raycast.gameObject.TryGetComponent<Selectable>(out Selectable selectable))
                        {
                            selectable = raycast.gameObject.GetComponentInParent<Selectable>();
                            if (selectable != null)
                            {
                                currentCursor = !selectable.enabled || selectable.interactable ? _uiClickCursor : _lockedCursor;
                            }
                        }
                        else
                        {
                            currentCursor = selectable.enabled && selectable.interactable ? _uiClickCursor : _lockedCursor;
                        }
                    }
                }

                // Applied on every call while loaded, even when the texture has not changed.
                Cursor.SetCursor(currentCursor, Vector2.zero, CursorMode.Auto);
            }
        }
    }
}
