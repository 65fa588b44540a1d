/*
 * Component exposing a serialized string id through IStringID; empty until set in the inspector.
 */
using ZALRAZO.Core.Unity.Interfaces;
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    public class StringID : CoreMonoBehaviour, IStringID
    {
        [SerializeField] protected string _id = string.Empty;

        public string id => _id;
    }
}
