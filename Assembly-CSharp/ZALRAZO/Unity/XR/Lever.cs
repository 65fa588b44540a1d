/*
 * Declares an empty Lever component with no fields or behaviour.
 */
using UnityEngine;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Unity.XR
{
    public class Lever : MonoBehaviour
    {
    }
}
