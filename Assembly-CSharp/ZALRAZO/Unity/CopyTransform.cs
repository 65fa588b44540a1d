/*
 * Copies a source Transform's world position, world rotation and local scale onto a target, each
 * optionally limited to chosen axes and rounded, at the moment picked by update. Awake and Start
 * copy once, the per-frame modes copy on every Update, LateUpdate or FixedUpdate, and ManualUpdate
 * waits for calls to ManualUpdate. In play mode the per-frame copies wait until AsyncInit has set
 * asyncInitDone; in edit mode, where ExecuteInEditMode lets the callbacks run, executeInEditMode
 * opens that gate instead. ExecuteCopy then checks executeInPlayMode or executeInEditMode for the
 * current mode, so both gates must pass.
 */
using ZALRAZO.Unity.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Nullable = ZALRAZO.Core.Unity.Validator.OptionalAttribute;

namespace ZALRAZO.Unity
{
    using Core.Unity.AsyncInit;
    using Core.Unity.Extensions;
    using Core.Unity.UI;
    /// <summary>
    /// Copy Transform class
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("ZALRAZO/Copy Transform")]
    public class CopyTransform : SimpleAsyncInitable
    {
        /// <summary>Transform origin</summary> 
        [Tooltip("Transform origin")]
        public Transform source;

        /// <summary>Transform that will copy origin transform</summary> 
        [Tooltip("Transform that will copy origin transform")]
        public Transform target;

        /// <summary>Override target position</summary> 
        [Tooltip("Override target position")]
        public bool position = true;
        /// <summary>Override target position X</summary> 
        public bool positionX = true;
        /// <summary>Override target position Y</summary> 
        public bool positionY = true;
        /// <summary>Override target position Z</summary> 
        public bool positionZ = true;
        /// <summary>Round de numbers with the number of digits</summary> 
        public int positionSmoothingDigits = 3;
        /// <summary>Round de numbers</summary> 
        public bool positionSmoothing;

        /// <summary>Override target rotation</summary> 
        [Tooltip("Override target rotation")]
        public bool rotation = true;
        /// <summary>Override target rotation X</summary> 
        public bool rotationX = true;
        /// <summary>Override target rotation Y</summary> 
        public bool rotationY = true;
        /// <summary>Override target rotation Z</summary> 
        public bool rotationZ = true;
        /// <summary>Round de numbers with the number of digits</summary> 
        public int rotationSmoothingDigits = 3;
        /// <summary>Round de numbers</summary> 
        public bool rotationSmoothing;

        /// <summary>Override scale rotation</summary> 
        [Tooltip("Override scale rotation")]
        public bool scale = true;
        /// <summary>Override scale rotation X</summary> 
        public bool scaleX = true;
        /// <summary>Override scale rotation Y</summary> 
        public bool scaleY = true;
        /// <summary>Override scale rotation Z</summary> 
        public bool scaleZ = true;
        /// <summary>Round de numbers with the number of digits</summary> 
        public int scaleSmoothingDigits = 3;
        /// <summary>Round de numbers</summary> 
        public bool scaleSmoothing;

        /// <summary>Select when copy is applied</summary> 
        [Tooltip("Select when copy is applied")]
        public UpdateRoutine update;

        /// <summary>Execute when play if active</summary> 
        [Tooltip("Execute when play if active")]
        public bool executeInPlayMode = true;

        /// <summary>Execute in Editor when play if Off</summary> 
        [Tooltip("Execute in Editor when play if Off")]
        public bool executeInEditMode;

        public override string asyncInitFamily => "00003_COPY_TRANSFORMS";
        /// <summary>
        /// The Awake copy runs right after base.Awake and does not wait for asyncInitDone, so it
        /// reads source as it stands at this component's Awake.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            if (update == UpdateRoutine.Awake)
                ExecuteCopy();
        }
        /// <summary>
        /// Waits one frame before the Start copy, then sets asyncInitDone, which from then on lets
        /// the per-frame routines copy in play mode.
        /// </summary>
        public override IEnumerator AsyncInit()
        {
            yield return null;
            if (update == UpdateRoutine.Start)
                ExecuteCopy();
            asyncInitDone = true;
        }

        /// <summary>
        /// Reset runs in the editor when the component is added or reset, so target starts as this
        /// object's own transform and only source must be set.
        /// </summary>
        void Reset()
        {
            target = gameObject.transform;
        }
        void ExecuteCopy()
        {
            // With the defaults, executeInPlayMode true and executeInEditMode false, copies happen
            // only while playing.
            if ((executeInEditMode && !Application.isPlaying) || (executeInPlayMode && Application.isPlaying))
            {
                // A missing or destroyed source or target, or both fields pointing at the same
                // Transform, skips the copy.
                if (source && target && source != target)
                {
                    if (position)
                    {
                        if (positionX && positionY && positionZ)
                            target.position = positionSmoothing ? source.position.Round(positionSmoothingDigits) : source.position;
                        else
                        {
                            // Partial copy starts from the target's current world position and
                            // overwrites only the selected axes; e.g. source (1,2,3), target
                            // (9,9,9) and only positionX give (1,9,9). This local variable shadows
                            // the bool field of the same name inside the block.
                            var position = target.position;
                            if (positionX)
                                position.x = source.position.x;
                            if (positionY)
                                position.y = source.position.y;
                            if (positionZ)
                                position.z = source.position.z;
                            target.position = positionSmoothing ? position.Round(positionSmoothingDigits) : position;
                        }
                    }
                    if (rotation)
                    {
                        // With all three axes the whole quaternion is copied, and rounding goes
                        // through the Round extension for Quaternion.
                        if (rotationX && rotationY && rotationZ)
                            target.rotation = rotationSmoothing ? source.rotation.Round(rotationSmoothingDigits) : source.rotation;
                        else
                        {
                            // Partial rotation works on the Euler angles Unity decomposes from
                            // each rotation, each in the 0 to 360 degree range, and writes the
                            // mixed triple back as a world rotation.
                            var rotation = target.eulerAngles;
                            if (rotationX)
                                rotation.x = source.eulerAngles.x;
                            if (rotationY)
                                rotation.y = source.eulerAngles.y;
                            if (rotationZ)
                                rotation.z = source.eulerAngles.z;
                            target.eulerAngles =  rotationSmoothing ? rotation.Round(rotationSmoothingDigits) : rotation; 
                        }
                    }
                    if (scale)
                    {
                        // Scale is copied local to local, so neither parent's scale is taken into
                        // account.
                        if (scaleX && scaleY && scaleZ)
                            target.localScale = scaleSmoothing ? source.localScale.Round(scaleSmoothingDigits) : source.localScale;
                        else
                        {
                            var scale = target.localScale;
                            if (scaleX)
                                scale.x = source.localScale.x;
                            if (scaleY)
                                scale.y = source.localScale.y;
                            if (scaleZ)
                                scale.z = source.localScale.z;
                            target.localScale = scaleSmoothing ? scale.Round(scaleSmoothingDigits) : scale;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after async init in play mode, or in edit mode when executeInEditMode is set;
        /// LateUpdate and FixedUpdate repeat the same gate.
        /// </summary>
        void Update()
        {
            if (asyncInitDone || (executeInEditMode && !Application.isPlaying))
                if (update == UpdateRoutine.Update)
                    ExecuteCopy();
        }

        void LateUpdate()
        {
            if (asyncInitDone || (executeInEditMode && !Application.isPlaying))
                if (update == UpdateRoutine.LateUpdate)
                    ExecuteCopy();
        }
        void FixedUpdate()
        {
            if (asyncInitDone || (executeInEditMode && !Application.isPlaying))
                if (update == UpdateRoutine.FixedUpdate)
                    ExecuteCopy();
        }
        /// <summary>
        /// Copies whatever update is set to and ignores asyncInitDone, though ExecuteCopy still
        /// applies the play and edit mode flags.
        /// </summary>
        public void ManualUpdate() => ExecuteCopy();

        /// <summary>
        /// Selecting ManualUpdate makes every automatic callback skip, which leaves ManualUpdate as
        /// the only caller.
        /// </summary>
        public enum UpdateRoutine
        {
            Update,
            LateUpdate,
            FixedUpdate,
            ManualUpdate,
            Awake,
            Start
        }
    }
}
