using BRARENEX.Workflow.Apis.Models.User;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface ITokenTransaction
    {
        /// <summary>
        /// The user the token signs in; null for an unknown token.
        /// </summary>
        UserDto GetUserByToken(string token);
    }
}
