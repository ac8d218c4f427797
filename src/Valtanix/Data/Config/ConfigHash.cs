/*
 * Exposes a fixed hash string as a compile-time constant.
 */
namespace Valtanix.Data.Config
{
    public static class ConfigHash
    {
        public const string HashValue = "99914b932bd37a50b983c5e7c90ae93b";
    }
}
