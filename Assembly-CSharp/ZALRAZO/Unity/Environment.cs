/*
 * Holds the shared file name for revisions data.
 */
namespace ZALRAZO.Unity
{
    public class Environment
    {
        public const string REVISIONS_FILENAME = "revisions.json";
    }
}
