/*
 * Fetches a Skype Online user through Office365Tenants and hands it back in a UserOutput. All
 * three AmazonParams methods share one read: a Get-CsOnlineUser run with the given Identity, with
 * passwords removed from its output. So they all return the same record, and AmazonConfiguration
 * gives a new AmazonParams on each call. XmlRpcClient stands apart as the XML-RPC proxy whose
 * PowershellCommands invokes the remote method of that name.
 */
using System.Linq;
using BRARENEX.Workflow.Amazon.Office365.Models;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Transactions.Implementations;
using BRARENEX.Workflow.Amazon.Office365.Parameters;
using BRARENEX.Workflow.Amazon.Office365.Result;
using CookComputing.XmlRpc;

namespace Amazon.Office365.Helpers
{
    /// <summary>
    /// The XML-RPC proxy of the PowerShell service.
    /// </summary>
    public class XmlRpcClient : XmlRpcClientProtocol
    {
        public PsResult PowershellCommands(PsParams parameters)
        {
            return (PsResult)Invoke("PowershellCommands", parameters);
        }
    }

    public static class AmazonConfiguration
    {
        public static AmazonParams GetAmazonParameters()
        {
            return new AmazonParams();
        }
    }

    /// <summary>
    /// Reads the output a PowerShell script left for a Skype Online user: the user as the online
    /// services hold it after the script.
    /// </summary>
    public class AmazonParams
    {
        public UserOutput GetSkypeOnlineUserParamsWithPowershell(SkypeOrganizationParamsDto paramsDto)
        {
            return Read(paramsDto);
        }

        public UserOutput GetSkypeOnlineUserAudioVideoStatusWithPowershell(SkypeOrganizationParamsDto paramsDto)
        {
            return Read(paramsDto);
        }

        public UserOutput AssignUserPoliciesWithPowershell(SkypeOrganizationParamsDto paramsDto)
        {
            return Read(paramsDto);
        }

        private static UserOutput Read(SkypeOrganizationParamsDto paramsDto)
        {
            try
            {
                // Single requires exactly one user: none or several throws
                // InvalidOperationException, which the catch below does not take. On success
                // Errors is an empty array, never null.
                return new UserOutput { Errors = new string[0], Response = Office365Tenants.WithoutPasswords(Office365Tenants.Run("Get-CsOnlineUser", new { paramsDto.Identity })).Single() };
            }
            catch (SystemLevelException e)
            {
                // Here Response stays null and the message is the only error.
                return new UserOutput { Errors = new[] { e.Message } };
            }
        }
    }

    public class UserOutput
    {
        public string[] Errors { get; set; }
        public object Response { get; set; }
    }
}
