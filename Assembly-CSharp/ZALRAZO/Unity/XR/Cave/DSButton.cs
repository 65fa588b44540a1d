/*
 * Declares bit-flag button sets and numeric axis ids for two pad families, Ds3 and Ds4, plus named
 * sorted-dictionary types that map button to button, axis to axis and button to axis. Button enums
 * are uint flags, so one value can hold several pressed buttons. For example, Select | Start is 1
 * | 8 = 9. Axis enums are plain ids with gaps between them, so they are not meant to be combined.
 * The map classes add no members of their own; key order follows each enum's numeric value.
 */
using System;
using System.Collections.Generic;

namespace ZALRAZO.Unity.XR.Cave
{
    /// <summary>
    /// Each button sits on its own bit, 0 through 16, so any mix fits in the low 17 bits of the
    /// uint.
    /// </summary>
    [Flags]
    public enum Ds3Button : uint
    {
        None        = 0,
        Select      = 1 << 0,
        L3          = 1 << 1,
        R3          = 1 << 2,
        Start       = 1 << 3,
        Up          = 1 << 4,
        Right       = 1 << 5,
        Down        = 1 << 6,
        Left        = 1 << 7,
        L2          = 1 << 8,
        R2          = 1 << 9,
        L1          = 1 << 10,
        R1          = 1 << 11,
        Triangle    = 1 << 12,
        Circle      = 1 << 13,
        Cross       = 1 << 14,
        Square      = 1 << 15,
        PS          = 1 << 16
    }

    /// <summary>
    /// Keys are kept sorted by flag value. Adding the same key twice throws, while the indexer
    /// overwrites the existing entry.
    /// </summary>
    public class Ds3ButtonMap : SortedDictionary<Ds3Button, Ds3Button>
    {
    }

    /// <summary>
    /// These values are ids, not bits, so combining them with OR gives a meaningless value. None
    /// (0) is the only unused slot below the first id.
    /// </summary>
    public enum Ds3Axis 
    {
        None        = 0,
        LX          = 14,
        LY          = 15,
        RX          = 16,
        RY          = 17,
        Up          = 22,
        Right       = 23,
        Down        = 24,
        Left        = 25,
        L2          = 26,
        R2          = 27,
        L1          = 28,
        R1          = 29,
        Triangle    = 30,
        Circle      = 31,
        Cross       = 32,
        Square      = 33,
    }

    
    public class Ds3AxisMap : SortedDictionary<Ds3Axis, Ds3Axis>
    {
    }
    
    /// <summary>
    /// Each key is a single Ds3Button flag, or a combination, mapped to one Ds3Axis id.
    /// </summary>
    public class Ds3ButtonAxisMap : SortedDictionary<Ds3Button, Ds3Axis>
    {
    }

    /// <summary>
    /// Bit order here differs from Ds3Button. For example, Up is bit 0 here but bit 4 there, so
    /// values must never be cast between the two enums.
    /// </summary>
    [Flags]
    public enum Ds4Button : uint
    {
        None        = 0,
        Up          = 1 << 0,
        Right       = 1 << 1,
        Down        = 1 << 2,
        Left        = 1 << 3,
        Square      = 1 << 4,
        Cross       = 1 << 5,
        Circle      = 1 << 6,
        Triangle    = 1 << 7,
        L1          = 1 << 8,
        R1          = 1 << 9,
        L2          = 1 << 10,
        R2          = 1 << 11,
        Share       = 1 << 12,
        Options     = 1 << 13,
        L3          = 1 << 14,
        R3          = 1 << 15,
        PS          = 1 << 16,
        TouchPad    = 1 << 17,
    }
    
    /// <summary>
    /// The same rules as Ds3ButtonMap apply: keys are sorted by numeric value and Add rejects
    /// duplicate keys.
    /// </summary>
    public class Ds4ButtonMap : SortedDictionary<Ds4Button, Ds4Button>
    {
    }
    
    /// <summary>
    /// Only the stick and trigger ids are defined. The numbers are not contiguous, because 13 to 15
    /// are skipped between RY and L2.
    /// </summary>
    public enum Ds4Axis 
    {
        None        = 0,
        LX          = 9,
        LY          = 10,
        RX          = 11,
        RY          = 12,
        L2          = 16,
        R2          = 17,
    }
    
    public class Ds4AxisMap : SortedDictionary<Ds4Axis, Ds4Axis>
    {
    }
    
    public class Ds4ButtonAxisMap : SortedDictionary<Ds4Button, Ds4Axis>
    {
    }
}
