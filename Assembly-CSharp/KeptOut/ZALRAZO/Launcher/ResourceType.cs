/*
 * Kinds of resource content: video, documentation or audio.
 */
namespace ZALRAZO.Launcher
{
    public enum ResourceType
    {
        video,
        documentation,
        audio
    };
}
