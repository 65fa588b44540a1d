/*
 * Wraps a mesh-rendered TextMeshPro text, exposing its color, text and size, its MeshRenderer, and
 * a font typed only as ScriptableObject.
 */
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Intended to wrap TMPro.
    /// </summary>
    public interface ITextMeshPro_Wrapper : IGameObject
    {
        #region Properties
        Color color { get; set; }
        string text { get; set; }
        float fontSize { get; set; }
        MeshRenderer meshRenderer { get; }
        ScriptableObject font { get; set; }
        #endregion
    }
}
