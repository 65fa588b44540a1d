namespace ZALRAZO.Launcher
{
    /// <summary>
    /// Enumeration for specify application state
    /// </summary>
    public enum ApplicationState { All, MyFavorites };

    /// <summary>
    /// Delegate for specify changin state event
    /// </summary>
    /// <param name="applicationState"></param>
    public delegate void ChangeApplicationsStateEvent( ApplicationState applicationState );
}
