/*
 * Declares a Unity property attribute with no data, acting only as a marker on fields.
 */
using UnityEngine;
namespace ZALRAZO.Unity {
    public class EditScriptableAttribute : PropertyAttribute
    {
        public EditScriptableAttribute()
        {
        }
    }
}
