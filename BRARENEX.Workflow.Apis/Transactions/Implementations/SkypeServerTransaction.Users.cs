/*
 * Reports which of the given Skype server ids have no Skype user on them, and how much user room
 * each of those has.
 */
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Models.Skype;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The Skype servers' room for users.
    /// </summary>
    public partial class SkypeServerTransaction
    {
        public List<SkypeServerCapacityDto> GetListOfServersWhichHaveNoUsers(List<int> servers)
        {
            // Duplicate ids count once; a server with even one SkypeUserDto row is left out, and
            // ServerRoom gives the room of the rest.
            return servers.Distinct().Where(s => !DataStore.Where<SkypeUserDto>(u => u.ServerId == s).Any())
                .Select(s => new SkypeServerCapacityDto { ServerId = s, AvailableUsersCount = SkypeSipDomainTransaction.ServerRoom(s) }).ToList();
        }
    }
}
