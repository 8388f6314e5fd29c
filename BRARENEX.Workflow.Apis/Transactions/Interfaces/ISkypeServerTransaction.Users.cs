using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Skype;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public partial interface ISkypeServerTransaction
    {
        /// <summary>
        /// The listed Skype servers that hold no Skype users yet, each with the users it has room for.
        /// </summary>
        List<SkypeServerCapacityDto> GetListOfServersWhichHaveNoUsers(List<int> servers);
    }
}
