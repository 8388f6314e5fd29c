namespace BRARENEX.Common.ErrorHandling
{
    /// <summary>
    /// The body of a successful answer: what it concerns, its outcome, and its data if any.
    /// </summary>
    public static class ApiResponseHandler
    {
        public static object SuccessResponseNoData(string name, string actionText)
        {
            return new { Message = name + " " + actionText };
        }

        public static object SuccessResponse(object data, string name)
        {
            return new { Message = name, Data = data };
        }
    }
}
