/*
 * Carries a list of trigger action models and a record count, and extends PaginationModel.
 */
using System.Collections.Generic;
using BRARENEX.Web.Models.Shared;

namespace BRARENEX.Web.Models.Triggers
{
    public class TriggerActionsModel : PaginationModel
    {
        public IList<TriggerActionModel> TriggerActions { get; set; }
        public int TotalRecords { get; set; }
    }
}
