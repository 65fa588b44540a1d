/*
 * Component that only stores serialized settings: an edit flag, a build target group number, an
 * update delay and a public array of define strings.
 */
#nullable enable
using System;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class Defines : MonoBehaviour
    {
        [SerializeField] private bool _edit;

        [SerializeField] private int _buildTargetGroup = 1;
        [SerializeField] private float _updateDelay = 5;
        public string[] defines = Array.Empty<string>();
    }
}
