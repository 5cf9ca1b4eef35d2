/*
 * License outcome codes valued 0 to 4 in declared order, with Success last.
 */
namespace LicenseEntities
{
    public enum LicenseResult
    {
        UserNotAuthenticated,
        SystemNotAuthenticated,
        LicenseExpired,
        Failed,
        Success
    }
}
