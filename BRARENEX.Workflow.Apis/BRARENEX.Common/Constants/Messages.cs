/*
 * Holds the fixed text for a call to an endpoint the caller may not use.
 */
namespace BRARENEX.Common.Constants
{
    public static class Messages
    {
        public const string YouAreNotAuthorizedToUseThisEndpoint = "You are not authorized to use this endpoint.";
    }
}
