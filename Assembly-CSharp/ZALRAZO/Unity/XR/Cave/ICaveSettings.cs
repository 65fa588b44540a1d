/*
 * Declares read-only cave settings: three float dimensions, integer offset, display count and
 * collaborative position, and two cap values. Sync takes a MultiFacerType, and its custom settings
 * default to null.
 */
namespace ZALRAZO.Unity.XR.Cave
{
    public interface ICaveSettings
    {
        float width { get; }
        float height { get; }
        float depth { get; }
        int offset { get; }
        int displayCount { get; }

        int collaborativePosition { get; }

        float capAngle { get; }
        float capHeight { get; }

        void Sync(MultiFacerType type, ICaveSettings custom = null);
    }
}
