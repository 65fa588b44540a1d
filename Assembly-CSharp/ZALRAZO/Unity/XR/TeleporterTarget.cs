using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    using Core.Unity;
    using Core.Unity.Validator;
    using Core.Unity.Extensions;

    /// <summary>
    /// Teleporter target point - the point to teleport at
    /// </summary>
    [ZALRAZOCustomEditor]
    public class TeleporterTarget : CoreMonoBehaviour
    {
        #region inner classes
        public enum State
        {
            none
            , pending
            , valid
            , wrong
        }
        #endregion

        #region fields
        [SerializeField] Color _noneColor = Color.white;
        [SerializeField] Color _pendingColor = Color.yellow;
        [SerializeField] Color _validColor = Color.green;
        [SerializeField] Color _wrongColor = Color.red;

        [SerializeField, Required] MeshRenderer _pingObject;

        [SerializeField, Required] Transform _orientationTarget;
        Material _orientationTargetMaterial;

        [SerializeField, Required] MeshRenderer _pole;
        #endregion

        #region properties
        public Transform orientationTarget => _orientationTarget;


        public State state
        {
            get => _state;
            set 
            { 
                // Assign the field first, because currentColor reads state to pick the colour.
                _state = value;
                var color = currentColor;

                // The pingObject appears on all teleport targets
                _pingObject.material.color = color;
                // Renderer.material gives this renderer its own material instance, so recolouring
                // one target leaves other targets sharing the asset unchanged.
                _pole.material.color = color;
                // Hide the pole on wrong targets
                _pole.gameObject.SetActive(value != State.wrong);
                
                // Change the color of the orientation indicator
                _orientationTargetMaterial.color = color;
                _orientationTarget.gameObject.SetActive(value == State.valid || value == State.pending);
            }
        }
        /// <summary>
        /// Defaults to none, but the renderers are only recoloured once the setter runs.
        /// </summary>
        State _state;

        /// <summary>
        /// This is the color of our state
        /// </summary>
        public Color currentColor
        {
            get
            {
                switch (state)
                {
                    case State.pending:
                        return _pendingColor;
                    case State.valid:
                        return _validColor;
                    case State.wrong:
                        return _wrongColor;
                    // Covers none and any value outside the declared states.
                    default:
                        return _noneColor;
                }
            }
        }

        /// <summary>
        /// This is the progress material that represents our current state
        /// </summary>
        public Material currentProgressMaterial => _progressMaterials[state];

        #endregion

        #region private variables
        bool _initDone = false;
        #endregion
        #region animation
        Dictionary<State, Material> _progressMaterials;
        #endregion
        #region public functions
        internal void Init(Transform parent)
        {
            // Repeat calls do nothing, so the parent and materials are set only once.
            if (!_initDone)
            {
                transform.SetParent(parent);
                _orientationTargetMaterial = _orientationTarget.GetComponent<MeshRenderer>().material;

                var unlitMaterial = Shader.Find("Unlit/Transparent Color");
                // Each state gets its own Material so their colours can differ.
                _progressMaterials = new Dictionary<State, Material>
            {
                { State.none, new Material(unlitMaterial) },
                { State.valid, new Material(unlitMaterial) },
                { State.pending, new Material(unlitMaterial) },
                { State.wrong, new Material(unlitMaterial) }
            };

                _progressMaterials[State.none].color = _noneColor.Alpha(.5f);
                _progressMaterials[State.valid].color = _validColor.Alpha(.5f);
                _progressMaterials[State.pending].color = _pendingColor.Alpha(.5f);
                _progressMaterials[State.wrong].color = _wrongColor.Alpha(.5f);

                // In FP mode the density of these ping indicators is unbearable
                // For that reason, we lower it here, to make it less dense, but still there
                if (NotifyManager.instance.activeUser.userType == UserType.FP)
                {
                    // Sink the pingObject a little bit
                    _pingObject.transform.localPosition = Vector3.up * 0.0025f;
                }

                _initDone = true;
            }
        }


        public void SetActive(bool value)
        {
            gameObject.SetActive(value);
        }
        #endregion
    }
}
