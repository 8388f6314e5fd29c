/*
 * Keeps line URI records in DataStore: it adds them, lists them by search term and user with
 * paging, fetches and deletes them by id, and sets which of them a user holds. GetLineUriDetails
 * is the lookup that delete and assign go through, so it always runs before any write is made. A
 * UserId of 0 on a record means no user holds it, and both listing and assignment depend on that
 * value.
 */
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.Skype;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The panel's stock of line URIs (phone numbers) and the panel users they are given to.
    /// </summary>
    public class LineUriTransaction : ILineUriTransaction
    {
        public LineUriDto AddLineUri(LineUriDto input)
        {
            // Runs before Insert, so if Unique throws, the URI is not stored.
            SkypeServerTransaction.Unique<LineUriDto>(l => l.LineURI, input.LineURI);
            return DataStore.Insert(input);
        }

        public PagedResultDto<LineUriDto> ListUserLineUris(LineUriSearchDto searchDetails)
        {
            // A UserId of 0 in the search lists every user's URIs; any other value keeps only that
            // user's. For example, UserId 5 keeps only records with UserId 5 whose LineURI matches
            // the term.
            var found = DataStore.Where<LineUriDto>(l => l.LineURI.Matches(searchDetails.SearchTerm) && (searchDetails.UserId == 0 || l.UserId == searchDetails.UserId));
            return QueryExtensions.Paged(found, searchDetails);
        }

        public LineUriDto GetLineUriDetails(int lineUriId)
        {
            return SkypeServerTransaction.Stored<LineUriDto>(lineUriId, "line URI");
        }

        public void DeleteLineUri(int lineUriId)
        {
            // Called only for its lookup and its result is dropped, so the delete is reached only
            // after Stored returns.
            GetLineUriDetails(lineUriId);
            DataStore.Delete<LineUriDto>(lineUriId);
        }

        /// <summary>
        /// The user holds exactly the listed line URIs; one held by another user stays with it.
        /// </summary>
        public List<LineUriDto> AssignLineUri2User(int userId, AssignLineUriListDto input)
        {
            // Every listed id is looked up first, so a lookup that throws stops the call before
            // any record changes.
            var lineUris = input.LineUriIds.Select(GetLineUriDetails).ToList();
            // A UserId of 0 means the URI is free, and one this user already holds also passes;
            // any other holder throws AlreadyExist.
            var taken = lineUris.FirstOrDefault(l => l.UserId != 0 && l.UserId != userId);
            if (taken != null)
            {
                throw new SystemLevelException("The line URI " + taken.LineURI + " is given to another user.", ErrorCodes.AlreadyExist);
            }
            // Walks the user's current URIs and then the requested ones. A held URI not in the
            // list is set back to 0, and a listed one gets userId. For example, a user holding
            // {1,2} and sending {2,3} ends with 1 freed and 2 and 3 held. URI 2 is visited twice
            // and written twice with the same value. An empty list frees everything the user held.
            foreach (var lineUri in DataStore.Where<LineUriDto>(l => l.UserId == userId).Concat(lineUris))
            {
                lineUri.UserId = input.LineUriIds.Contains(lineUri.Id) ? userId : 0;
                DataStore.Update(lineUri);
            }
            // Read back from the store so the result shows the updates just written.
            return DataStore.Where<LineUriDto>(l => l.UserId == userId);
        }
    }
}
