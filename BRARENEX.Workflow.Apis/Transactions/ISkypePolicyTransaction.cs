using System.Collections.Generic;

namespace BRARENEX.Workflow.Apis.Transactions
{
    /// <summary>
    /// The objects of one kind (policies, dial plans, federated domains, ...) on a Skype server role.
    /// </summary>
    public interface ISkypePolicyTransaction<T>
    {
        List<T> List(int serverRoleId);
        T Add(T dto);
        T Update(T dto);
        void Delete(int serverRoleId, string name);
    }
}
