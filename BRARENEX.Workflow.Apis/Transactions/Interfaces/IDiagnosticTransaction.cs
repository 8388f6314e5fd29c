using System.Collections.Generic;
using BRARENEX.DAL.Models;
using BRARENEX.Workflow.Apis.Models.Diagnostic;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// The panel's health checks: the store and TCP ports on this host, and what lives on the
    /// managed Windows servers.
    /// </summary>
    public interface IDiagnosticTransaction
    {
        List<DiagnosticDto> GetGeneralInfo(Server server);
        List<DiagnosticDto> GetDatabaseInfo();
        List<DiagnosticDto> GetPortalAndApiInfo(int port);
        List<DiagnosticDto> GetPrimaryServerInfo();
        List<DiagnosticDto> GetWinServicesInfo();
        List<DiagnosticDto> GetWcfServicesInfo();
        List<DiagnosticDto> GetHcPortInfo();
        List<DiagnosticDto> GetHcComInfo();
        List<DiagnosticDto> GetTaskSchedulerInfo(Server server);
        List<DiagnosticDto> GetServersInfo();
    }
}
