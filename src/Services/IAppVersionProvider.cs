/*
 * Declares a contract that exposes the app's version as a read-only string.
 */
namespace ElvoNex.Services
{
    public interface IAppVersionProvider
    {
        string AppVersion { get; }

    }

}
