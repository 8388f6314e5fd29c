using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IFormMandatoryFieldsTransaction
    {
        /// <summary>
        /// The form's mandatory fields; NotFound for a form that has none.
        /// </summary>
        List<FormMandatoryFieldDto> GetAllMandatoryFields(string formName);
    }
}
