using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.ServerInfo;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// The panel host's own system information, and the Windows services of the managed server at
    /// an address (none: the primary server).
    /// </summary>
    public interface IServerInfoTransaction
    {
        SystemInfoDto GetSystemInformation();
        IEnumerable<SystemServiceInfoDto> GetAllSystemServices(string serverIp);
        void StartSystemService(string serviceName, string serverIp);
        void StopSystemService(string serviceName, string serverIp);
        void PauseSystemService(string serviceName, string serverIp);
        void ContinueSystemService(string serviceName, string serverIp);
        void RestartSystemService(string serviceName, string serverIp);
        void SetServiceStatusManual(string serviceName, string serverIp);
        void SetServiceStatusAutomatic(string serviceName, string serverIp);
        void SetServiceStatusDisable(string serviceName, string serverIp);
    }
}
