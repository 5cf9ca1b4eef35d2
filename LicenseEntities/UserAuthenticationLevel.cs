/*
 * User authentication outcomes valued 0 to 4; Success is 3, with EvaluationExpired after it.
 */
namespace LicenseEntities
{
    public enum UserAuthenticationLevel
    {
        AccountDeactivated,
        InvalidCredentials,
        NotConfirmed,
        Success,
        EvaluationExpired
    }
}
