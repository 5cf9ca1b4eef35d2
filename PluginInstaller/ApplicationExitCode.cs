/*
 * Named exit code values: success is zero, error is one, and restart and shutdown use 200 and 201.
 */
namespace PluginInstaller
{
    public enum ApplicationExitCode
    {
        Success = 0,
        FailedWithError = 1,
        RestartedForAdmin = 200,
        ShutdownForUpdate = 201,
    }
}
