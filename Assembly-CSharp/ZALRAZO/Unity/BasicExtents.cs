namespace ZALRAZO.Unity {
    /// <summary>
    /// Common base of the bounds helpers (ColliderExtents, RendererExtents); each holds its own static methods.
    /// </summary>
    public abstract class BasicExtents {
    }
}
