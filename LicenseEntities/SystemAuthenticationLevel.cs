/*
 * System authentication outcomes valued 0 to 3 in declared order, with Success last.
 */
namespace LicenseEntities
{
    public enum SystemAuthenticationLevel
    {
        UserNotAuthenticated,
        UnknownSystemId,
        AccountDeactivated,
        Success
    }
}
