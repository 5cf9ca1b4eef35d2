/*
 * System registration outcomes valued 0 to 3, Success last; the trailing comma adds no member.
 */
namespace LicenseEntities
{
    public enum SystemRegistrationResult
    {
        UserNotAuthenticated,
        AccountDeactivated,
        NoRegistrationsRemaining,
        Success,
    }
}
