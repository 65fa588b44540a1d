/*
 * Lets the user point at an interactive object and press the primary button to start an orange
 * outline blink on the collider the raycast hit. Blinks live in a pool of BlinkingElements that
 * only grows. Each ready tick advances every entry, clears finished ones, and reuses the first
 * inactive entry for a new press before adding another. If the user is missing or locked, all
 * active blinks are cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity.XR.Highlight;

using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/Devices/Blink (DeviceBlinkInteractiveElement)")]
	public class DeviceBlinkInteractiveElement : DeviceBase<ITargetInteractive>
    {
        /// <summary>
        /// A Blinking Object instance
        /// </summary>
		readonly private List<BlinkingElements> _pool = new List<BlinkingElements>();

        /// <summary>
        /// Blinks always use orange, whatever the serialized _highlightColor holds.
        /// </summary>
        public override Highlight.Color highlightColor
        {
            get => Highlight.Color.Orange;
            set => Debug.Log("Not implemented");
        }
        public override void ReplayUpdate()
        {
            if (targeterReady)
            {
                // Each entry blinks first and is cleared once it is no longer active, so a
                // finished entry is free for reuse by a press in the same tick.
                for (int i = 0; i < _pool.Count; i++)
                {
                    _pool[i].Blink();
                    if (!_pool[i].active)
                        _pool[i].Clear();
                }

                // A non-positive activeTick makes the activeUser getter return the user at once
                // instead of withholding it until the replay tick advances.
                activeTick = -1;
                if (!activeUser.IsDestroyed() && !activeUser.locked)
                {
                    /* DURANTE TODO EL TIEMPO, HACER RAYCAST, QUE NORMALMENTE INTERACTUA */
                    target = this.RaycastWith<ITargetInteractive>(null, true, true);
                    
                    /* CUANDO PULSO EL BOTON, COJO EL RESULTADO DEL RAYCAST Y LO APLICO EN LA FUNCION */
                    if (input.IsButtonDown(ButtonID.Primary))
                    {
                        // The hovered target is dropped, and the press then acts on activeHit as
                        // the raycast above left it.
                        target = null;
                        var hit = activeHit;
                        if (hit.collider)
                        {
                            var found = false;
                            for (int i = 0; i < _pool.Count; i++)
                            {
                                if (!_pool[i].active)
                                {
                                    // A reused entry is cleared and given the current
                                    // GlobalXRSettings blink time and rate before its new element
                                    // is added.
                                    _pool[i].Clear();
                                    _pool[i].maxBlinkTime = GlobalXRSettings.blinkMaxTime;
                                    _pool[i].blinkRate = GlobalXRSettings.blinkFrequency;
                                    _pool[i].AddElement(hit.collider.gameObject, highlightColor, true, OutlineMode.OutlineVisible);
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                var newBlink = new BlinkingElements();
                                newBlink.AddElement(hit.collider.gameObject, highlightColor, true, OutlineMode.OutlineVisible);
                                _pool.Add(newBlink);
                            }
                        }
                    }
                }
                else
                {
                    // The else branch runs when the user is destroyed or locked, and stops every
                    // running blink.
                    if (_pool != null && _pool.Count > 0)
                    {
                        for (int i = 0; i < _pool.Count; i++)
                        {
                            if (_pool[i].active)
                                _pool[i].Clear();
                        }
                    }
                }
            }
        }
    }
}
