/*
 * Mail sending outcomes valued 0 to 3 in declared order, with Success last.
 */
namespace LicenseEntities
{
    public enum MailSendResult
    {
        AccountDeactivated,
        InvalidCredentials,
        UserAlreadyConfirmed,
        Success
    }
}
