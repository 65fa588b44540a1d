/*
 * Gives each member an explicit number, so reordering members does not change the numbers stored
 * for them.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    public enum ExecuteWhen { Manually = 0, Awake = 1, Start = 2, OnEnable = 3, OnDisable = 4, Update = 5, LateUpdate = 6}
    public enum SiblingMode { above = 0, below = 1}
}
