/*
 * Vendor code outcomes valued 0 to 2; unlike most enums here, Success comes first at 0.
 */
namespace LicenseEntities
{
    public enum SetVendorCodeResult
    {
        Success,
        InvalidVendorCode,
        Failed
    }
}
