/*
 * Class marker attribute with no data or logic of its own.
 */
using System;

namespace ZALRAZO.Core.Unity
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ZALRAZOCustomEditorAttribute : Attribute
    {
    }
}
