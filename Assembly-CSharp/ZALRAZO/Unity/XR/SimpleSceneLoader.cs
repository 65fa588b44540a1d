/*
 * Concrete AsyncSceneLoader component that adds no members of its own.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class SimpleSceneLoader : AsyncSceneLoader
    {
    }
}
