/*
 * Three outcomes of sending a confirmation code, valued 0 to 2 in declared order.
 */
namespace LicenseEntities
{
    public enum ConfirmationCodeSendingResult
    {
        NotSent,
        SentToUser,
        SentToLicenseHandler,
    }
}
