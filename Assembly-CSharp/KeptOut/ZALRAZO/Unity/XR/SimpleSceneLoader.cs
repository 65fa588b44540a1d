/*
 * Adds no members; behaves exactly as AsyncSceneLoader.
 */
namespace ZALRAZO.Unity.XR
{
    public class SimpleSceneLoader : AsyncSceneLoader
    {
    }
}
