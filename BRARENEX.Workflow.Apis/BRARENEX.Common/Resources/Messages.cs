/*
 * Holds fixed texts for a product outlasting its reseller and for an unreachable server.
 */
namespace BRARENEX.Common.Resources
{
    public static class Messages
    {
        public const string ProductValidityGraterThanResellerMessage = "The product is valid longer than the reseller's own.";
        public const string vCloudUnavailable = "The server could not be reached.";
    }
}
