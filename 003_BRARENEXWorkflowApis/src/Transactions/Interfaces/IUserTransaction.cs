using BRARENEX.Workflow.Apis.Models.User;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IUserTransaction
    {
        UserDto GetUserDetails(int userId);
    }
}
