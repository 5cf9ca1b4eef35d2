/*
 * Mail sending outcomes valued 0 to 4, repeating MailSendResult's first three names and values.
 */
namespace LicenseEntities
{
    public enum MailSendExResult
    {
        AccountDeactivated,
        InvalidCredentials,
        UserAlreadyConfirmed,
        SuccessSentToUser,
        ConfirmationPendingByLicenseHandler
    }
}
