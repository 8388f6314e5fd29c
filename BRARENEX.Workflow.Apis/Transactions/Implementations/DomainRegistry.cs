using System;
using BRARENEX.Common.Constants;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using ZARegistry.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The registrar's work at the domain registry, with the account of the Domain Registry server.
    /// </summary>
    internal static class DomainRegistry
    {
        /// <summary>
        /// Runs the call on a new client; a refusal is a SystemLevelException by the registry's code.
        /// </summary>
        public static T Run<T>(Func<IZARegistryClient, T> call)
        {
            var server = ManagedServers.ServerOf(ManagedServers.DomainRegistry);
            var client = new ZARegistryClient(ProvisioningDefaultsConstants.RegistryAddress, server.UserName, server.Password);
            var result = call(client);
            var error = client.ErrorMsg ?? "";
            if (error.Length > 0)
            {
                throw new SystemLevelException(error, error.StartsWith("2303") ? ErrorCodes.NotFound
                    : error.StartsWith("2302") ? ErrorCodes.AlreadyExist
                    : error.StartsWith("2200") ? ErrorCodes.PreconditionFailed : ErrorCodes.InvalidData);
            }
            return result;
        }
    }
}
