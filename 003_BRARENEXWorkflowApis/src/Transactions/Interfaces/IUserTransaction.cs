using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.User;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IUserTransaction
    {
        UserDto GetUserDetails(int userId);
        DataDto<UserDto> GetUserProfileAsync(int apiUserId);
    }
}
