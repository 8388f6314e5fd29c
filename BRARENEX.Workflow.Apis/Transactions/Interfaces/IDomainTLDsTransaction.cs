/*
 * Declares one registrant's top-level domain operations: a filtered, sorted and paged listing, and
 * creating, reading, updating and deleting single entries by id.
 */
using BRARENEX.Workflow.Apis.Models;
using BRARENEX.Workflow.Apis.Models.DomainTLDs;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// The registrants' TLDs. A query is an SQL LIKE pattern ("%co%").
    /// </summary>
    public interface IDomainTLDsTransaction
    {
        ProcessResult<JsonResultDto<DomainTLDDto>> GetAllDomainTLDs(int userId, int? ownerId, int registrantId, string query, int skip, int take, string orderBy, string orderDirection);
        /// <summary>
        /// Create, update and delete return int? rather than a ProcessResult, so callers must
        /// handle a null result.
        /// </summary>
        int? CreateTLD(string tldName, int registrantId, int userId);
        int? UpdateTLD(int registrantId, int tldId, string tldName, int userId);
        ProcessResult<DomainTLDDto> GetTLDDetails(int tldId);
        int? DeleteTLD(int tldId);
    }
}
