/*
 * Declares line URI operations: adding, a paged listing through a search dto, reading details and
 * deleting by id. It also assigns a list of line URIs to one user and returns the resulting dtos.
 */
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.Skype;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface ILineUriTransaction
    {
        LineUriDto AddLineUri(LineUriDto input);
        PagedResultDto<LineUriDto> ListUserLineUris(LineUriSearchDto searchDetails);
        LineUriDto GetLineUriDetails(int lineUriId);
        void DeleteLineUri(int lineUriId);
        List<LineUriDto> AssignLineUri2User(int userId, AssignLineUriListDto input);
    }
}
