/*
 * Flattens model state into one ErrorResponse with a ModelErrorDto per error, so a key with two
 * errors yields two entries and valid state yields an empty list.
 */
using System.Linq;
using System.Web.Http.ModelBinding;
using BRARENEX.Workflow.Apis.Helper;

namespace BRARENEX.Common.HelpersExtensions
{
    public static class ModelStateExtensions
    {
        /// <summary>
        /// The model errors, each under its key.
        /// </summary>
        public static ErrorResponse GetValidationErrors(this ModelStateDictionary modelState)
        {
            return new ErrorResponse
            {
                Errors = modelState.SelectMany(s => s.Value.Errors.Select(e => new ModelErrorDto(s.Key, e.ErrorMessage))).ToList()
            };
        }
    }
}
