/*
 * Declares the MultiFacerType enum of named multi-facer variants and the IMultiFacer contract. The
 * contract exposes a camera rig and main camera, stereo and eye-separation settings, the active
 * ICaveSettings, views by name, fading, and JSON settings read and write.
 */
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Utils.JSON;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Cave
{
    public enum MultiFacerType
    {
        /// <summary>
        /// Members have no explicit values, so they count up from 0 in order: Basic is 0 and
        /// Collaborative is 1. Inserting a member shifts every later value.
        /// </summary>
        Basic,

        /* V1SP */
        Collaborative,
        CollaborativeType0,

        /* V2SP */
        CappedCollaborative,

        CappedCollaborativeType0,

        Custom,
        DMNpWFront,
        DMNpWBottom,
        Standard,
        Default,
        NpWBottom,
        DynamicByHalfHorizontally,
        DynamicByHalfHorizontallyEvenFirst,
        DynamicByHalfHorizontallyCap,
        DynamicByHalfHorizontallyCapEvenFirst,
        Multiple,
        NATIF_P3x1,
    }

    public interface IMultiFacer : IGameObject, IActivable
    {
        /// <summary>
        /// An interface constant, reachable as IMultiFacer.DEFAULT_EYE_SEP without an instance.
        /// </summary>
        public const float DEFAULT_EYE_SEP = 0.064f;

        GameObject cameraRig { get; }
        Camera mainCamera { get; }

        /// <summary>
        /// Write-only, because no getter is declared.
        /// </summary>
        float farClipPlane { set; }

        bool stereo { get; set; }
        float eyeSeparation { get; set; }

        ICaveSettings activeSettings { get; }

        IStereoRendering GetView(string name);

        bool GetCapActive();

        void Fade(float duration, Color color);

        /// <summary>
        /// Returns five values through out parameters: an active flag, plus row, column, row
        /// position and column position.
        /// </summary>
        void ExtractCollaborativeScreenSettings(out bool active, out int row, out int column, out int rowPosition, out int columnPosition);

        /// <summary>
        /// capAngle and capHeight are nullable and default to null, so a type can be saved without
        /// cap values.
        /// </summary>
        void SaveMultiFacerType(MultiFacerType type, float? capAngle = null, float? capHeight = null);

        void WriteSettings(JSONNode settingsNode, JSONNode appNode);

        void ReadSettings(JSONNode settingsNode, JSONNode appNode);
    }
}
