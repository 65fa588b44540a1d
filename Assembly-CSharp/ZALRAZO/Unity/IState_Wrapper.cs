/*
 * Enums naming rest states and one-way transitions for visibility and for two-, three- and
 * four-pose animations.
 */
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity
{ 
    public enum VisibilityState
    {
        Visible,
        Hidden,
        VisibleToHidden,
        HiddenToVisible
    }

    public enum Animation2State
    {
        A = 0,
        B = 1,
        AtoB = 2,
        BtoA = 3,
    }

    /// <summary>
    /// Here and in the two- and four-pose enums, rest poses take the lowest values and transitions
    /// follow, ordered by source pose and then target pose.
    /// </summary>
    public enum Animation3State
    {
        A = 0,
        B = 1,
        C = 2,
        AtoB = 3,
        AtoC = 4,
        BtoA = 5,
        BtoC = 6,
        CtoA = 7,
        CtoB = 8
    }

    public enum Animation4State
    {
        A = 0,
        B = 1,
        C = 2,
        D = 3,
        AtoB = 4,
        AtoC = 5,
        AtoD = 6,
        BtoA = 7,
        BtoC = 8,
        BtoD = 9,
        CtoA = 10,
        CtoB = 11,
        CtoD = 12,
        DtoA = 13,
        DtoB = 14,
        DtoC = 15
    }
}
