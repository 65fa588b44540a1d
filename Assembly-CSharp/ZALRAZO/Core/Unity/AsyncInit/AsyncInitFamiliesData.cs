/*
 * Base for providers that return the set of async init families as an array.
 */
namespace ZALRAZO.Core.Unity.AsyncInit
{
    public abstract class AsyncInitFamiliesData
    {
        public abstract AsyncInitFamilyData[] GetAsyncInitFamilies();
    }
}
