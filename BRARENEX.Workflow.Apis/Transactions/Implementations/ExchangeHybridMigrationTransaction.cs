/*
 * Handles Office 365 hybrid migration: endpoints exist only on Office 365 and are listed live,
 * while batches are created there and also recorded in the panel's DataStore with their users and
 * a status. Run moves a batch from Created to Syncing (Start) to Completed (Complete), refusing
 * any other order. Every Office 365 command addresses its object by an Identity made of
 * organization system name, object kind and name. Batch lookups go through FindBatch, which
 * resolves the organization by name and matches batch names ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Apis.Wrappers;
using Newtonsoft.Json.Linq;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Office 365 migration endpoints (read live from Office 365) and batches (kept by the panel,
    /// run on Office 365), known there as organization\kind\name.
    /// </summary>
    public class ExchangeHybridMigrationTransaction : IExchangeHybridMigrationTransaction
    {
        /// <summary>
        /// The batch states, kept only in the panel record; Run allows Created to Syncing and
        /// Syncing to Completed.
        /// </summary>
        private const string Created = "Created";
        private const string Syncing = "Syncing";
        private const string Completed = "Completed";

        private const string Endpoint = "MigrationEndpoint";
        private const string Batch = "MigrationBatch";

        /// <summary>
        /// E.g. ("org1", "MigrationBatch", "b1") gives "org1\MigrationBatch\b1".
        /// </summary>
        private static string Identity(string organization, string kind, string name)
        {
            return organization + "\\" + kind + "\\" + name;
        }

        /// <summary>
        /// Id is the organization id for endpoints and the batch record id for batches.
        /// </summary>
        private static ResponseDto Done(int id, string message)
        {
            return new ResponseDto { IsSuccess = true, Id = id, Message = message };
        }

        public ResponseDto CreateMigrationEndpoint(ExchangeMigrationEndpointDto input)
        {
            var organization = Organizations.FindByName(input.Organization);
            // Duplicate names are checked against the live Office 365 list, ignoring case.
            if (GetAllMigrationEndpoints(input).Any(e => string.Equals(e.EndpointName, input.EndpointName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new SystemLevelException("The endpoint exists already.", ErrorCodes.AlreadyExist);
            }
            var exchange = ManagedServers.ServerOf(ManagedServers.Exchange);
            ManagedServers.Run(ManagedServers.Office365, "New-MigrationEndpoint", new
            {
                Identity = Identity(organization.SystemName, Endpoint, input.EndpointName),
                Organization = organization.SystemName,
                input.EndpointName,
                ExchangeRemoteMove = true,
                RemoteServer = string.IsNullOrEmpty(input.RemoteServer) ? exchange.HostName : input.RemoteServer,
                Credentials = exchange.UserName
            });
            return Done(organization.Id, "Migration endpoint created.");
        }

        public List<ExchangeMigrationEndpointDto> GetAllMigrationEndpoints(ExchangeMigrationEndpointSearchDto searchDto)
        {
            var organization = Organizations.FindByName(searchDto.Organization);
            return ManagedServers.Run(ManagedServers.Office365, "Get-MigrationEndpoint", new { Organization = organization.SystemName })
                .Select(e => JObject.FromObject(e).ToObject<ExchangeMigrationEndpointDto>()).ToList();
        }

        /// <summary>
        /// The users must be mailboxes of the organization on its Exchange server.
        /// </summary>
        public ResponseDto CreateMigrationBatch(NewMigrationBatchDto input)
        {
            var organization = Organizations.FindByName(input.Organization);
            if (string.IsNullOrWhiteSpace(input.BatchName))
            {
                throw new SystemLevelException("The batch name is required.", ErrorCodes.InvalidData);
            }
            // Batch names are unique per organization, ignoring case, in the panel's records.
            if (DataStore.Find<ExchangeMigrationBatchDto>(b => b.Organization == organization.SystemName && string.Equals(b.BatchName, input.BatchName, StringComparison.OrdinalIgnoreCase)) != null)
            {
                throw new SystemLevelException("The batch exists already.", ErrorCodes.AlreadyExist);
            }
            // Each user may be given as alias or primary address and is resolved to the primary
            // address. ToList runs the lookup now, so the first unknown user throws before
            // anything is sent to Office 365.
            var users = input.Users.Select(u =>
            {
                var mailbox = DataStore.Find<ExgMailboxDto>(m => m.OrganizationId == organization.Id
                                                               && (string.Equals(m.Alias, u, StringComparison.OrdinalIgnoreCase) || string.Equals(m.PrimarySmtpAddress, u, StringComparison.OrdinalIgnoreCase)));
                if (mailbox == null)
                {
                    throw new SystemLevelException("'" + u + "' is no mailbox of the organization.", ErrorCodes.InvalidData);
                }
                return mailbox.PrimarySmtpAddress;
            }).ToList();
            // Takes the first endpoint returned for the named identity; its own EndpointName is
            // then used for the batch and stored.
            var endpoint = ManagedServers.Run(ManagedServers.Office365, "Get-MigrationEndpoint", new { Identity = Identity(organization.SystemName, Endpoint, input.EndpointName) })[0];
            ManagedServers.Run(ManagedServers.Office365, "New-MigrationBatch", new
            {
                Identity = Identity(organization.SystemName, Batch, input.BatchName),
                Organization = organization.SystemName,
                Name = input.BatchName,
                SourceEndpoint = endpoint["EndpointName"],
                input.TargetDeliveryDomain,
                Users = users
            });
            // The record is written only after New-MigrationBatch returns, starting in Created.
            var batch = DataStore.Insert(new ExchangeMigrationBatchDto
            {
                Organization = organization.SystemName,
                BatchName = input.BatchName,
                EndpointName = Convert.ToString(endpoint["EndpointName"]),
                Status = Created,
                Users = users
            });
            return Done(batch.Id, "Migration batch created.");
        }

        public List<ExchangeMigrationBatchDto> GetMigrationBatches(MigrationBatchOpsDto input)
        {
            var organization = Organizations.FindByName(input.Organization);
            // Returns every stored batch of the organization, with no paging.
            return DataStore.Where<ExchangeMigrationBatchDto>(b => b.Organization == organization.SystemName);
        }

        public ResponseDto StartMigrationBatch(MigrationBatchOpsDto input)
        {
            // Start is allowed only on a batch in Created.
            return Run(input.Organization, input.BatchName, "Start", Created, Syncing);
        }

        public ResponseDto CompleteMigrationBatch(MigrationBatchOpsDto input)
        {
            // Complete is allowed only on a batch in Syncing.
            return Run(input.Organization, input.BatchName, "Complete", Syncing, Completed);
        }

        /// <summary>
        /// Runs the command on a batch in the state it needs, and notes the state it leads to.
        /// </summary>
        private static ResponseDto Run(string organization, string batchName, string verb, string from, string to)
        {
            var batch = FindBatch(organization, batchName);
            if (batch.Status != from)
            {
                // E.g. completing a Created batch gives "The batch is Created, not Syncing." with
                // PreconditionFailed.
                throw new SystemLevelException("The batch is " + batch.Status + ", not " + from + ".", ErrorCodes.PreconditionFailed);
            }
            ManagedServers.Run(ManagedServers.Office365, verb + "-MigrationBatch", new { Identity = Identity(batch.Organization, Batch, batch.BatchName) });
            // The status is stored only after the command returns, so a failed command leaves it
            // unchanged.
            batch.Status = to;
            DataStore.Update(batch);
            return Done(batch.Id, "Migration batch " + to + ".");
        }

        private static ExchangeMigrationBatchDto FindBatch(string organization, string batchName)
        {
            var systemName = Organizations.FindByName(organization).SystemName;
            // Stored batches carry the organization's system name, so the name given is resolved
            // first.
            var batch = DataStore.Find<ExchangeMigrationBatchDto>(b => b.Organization == systemName && string.Equals(b.BatchName, batchName, StringComparison.OrdinalIgnoreCase));
            if (batch == null)
            {
                throw new SystemLevelException("Migration batch not found.", ErrorCodes.NotFound);
            }
            return batch;
        }

        public ResponseDto RemoveMigrationBatch(string batchName, MigrationBatchOpsDto input)
        {
            var batch = FindBatch(input.Organization, batchName);
            // Removed on Office 365 first; the record is deleted only if that call returns.
            ManagedServers.Run(ManagedServers.Office365, "Remove-MigrationBatch", new { Identity = Identity(batch.Organization, Batch, batch.BatchName) });
            DataStore.Delete<ExchangeMigrationBatchDto>(batch.Id);
            return Done(batch.Id, "Migration batch removed.");
        }

        public List<string> GetMigrationUsers(MigrationBatchOpsDto input)
        {
            // Returns the stored users, not a live list from Office 365.
            return FindBatch(input.Organization, input.BatchName).Users;
        }

        public ResponseDto RemoveMigrationBatchUser(string userName, MigrationBatchUserDeletionDto input)
        {
            var batch = FindBatch(input.Organization, input.BatchName);
            var user = batch.Users.FirstOrDefault(u => string.Equals(u, userName, StringComparison.OrdinalIgnoreCase) || u.StartsWith(userName + "@", StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                throw new SystemLevelException("The user is not in the batch.", ErrorCodes.NotFound);
            }
            batch.Users.Remove(user);
            // The remaining users are sent to Office 365 before the shortened list is stored.
            ManagedServers.Run(ManagedServers.Office365, "Set-MigrationBatch", new { Identity = Identity(batch.Organization, Batch, batch.BatchName), Users = batch.Users });
            DataStore.Update(batch);
            return Done(batch.Id, "User removed from the batch.");
        }
    }
}
