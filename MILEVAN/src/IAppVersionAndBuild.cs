namespace MILEVAN
{
    /// <summary>
    /// The installed build's version, given by the platform.
    /// </summary>
    public interface IAppVersionAndBuild
    {
        string GetVersionNumber();
    }
}
