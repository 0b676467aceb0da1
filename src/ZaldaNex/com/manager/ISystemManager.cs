namespace com.SystemManager
{
    /// <summary>
    /// Platform services: the app's version and build, and opening a web address outside the app.
    /// </summary>
    public interface ISystemManager
    {
        string Version { get; }
        string Build { get; }
        void OpenUrl(string url);
    }
}
