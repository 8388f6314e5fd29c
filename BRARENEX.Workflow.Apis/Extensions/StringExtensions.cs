/*
 * True for any non-empty string, whitespace included, so " " gives true.
 */
namespace BRARENEX.Workflow.Apis.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNotNullAndNotEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }
    }
}
