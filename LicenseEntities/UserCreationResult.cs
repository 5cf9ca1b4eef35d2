/*
 * User creation outcomes valued 0 to 3; Success is last at 3.
 */
namespace LicenseEntities
{
    public enum UserCreationResult
    {
        NoRegistrationsRemaining,
        InvalidVendorCode,
        UserAlreadyExists,
        Success,
    }
}
