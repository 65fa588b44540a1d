/*
 * Inspector property attribute with no data or logic of its own.
 */
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    public class ReadOnlyAttribute : PropertyAttribute
    {
    }
}
