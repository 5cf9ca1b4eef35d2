/*
 * Outcomes of sending a password change mail, valued 0 to 3 in order.
 */
namespace LicenseEntities
{
    public enum PasswordChangeMailSendResult
    {
        AccountDeactivated,
        InvalidCredentials,
        MailAlreadySent,
        Success
    }
}
