/*
 * Manages EC2 machines for organizations. Each machine is a store record whose instance id names
 * an instance on the AWS server. Every change runs an AWS command against that id before the
 * record is written. GetVmById loads a machine together with its owner, organization and OS
 * template. Scope checks let an administrator, meaning a null conditional user, reach every
 * machine. Power changes follow the state recorded in the store, not the live state. The class
 * also serves snapshots, providers, templates, export scripts and per-user feature usage counts
 * from the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.Common.Helpers;
using BRARENEX.DAL;
using BRARENEX.Provisioning.Endpoints.Base;
using BRARENEX.Workflow.Amazon;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.CloudVirtualization;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.SnapShot;
using BRARENEX.Workflow.Apis.Models.User;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// EC2 machines: records in the store, each an instance on the AWS server, commanded by its
    /// instance id; their providers and templates, and the usage they count.
    /// </summary>
    public class AmazonVirtualMachinesTransaction : IAmazonVirtualMachinesTransaction, ICloudOsTemplatesTransaction, IProviderTransaction, ICResourceTransaction
    {
        /// <summary>
        /// Power states as stored in PowerStatus and sent as State. Comparisons with them are
        /// ordinal and case-sensitive.
        /// </summary>
        private const string Running = "running";
        private const string Stopped = "stopped";

        public bool DoesVmNameExist(string displayName, int providerId, int virtualMachineId = 0)
        {
            // Names are compared ignoring case, within one provider only. The machine's own id is
            // excluded so that an update can keep its name; the default 0 is used when checking a
            // new machine's name.
            return DataStore.Find<AmazonVmDto>(v => v.ProviderId == providerId && v.Id != virtualMachineId && string.Equals(v.DisplayName, displayName, StringComparison.OrdinalIgnoreCase)) != null;
        }

        /// <summary>
        /// Runs the template's image as a new instance, started, with the administrator password
        /// encrypted for the key pair when its public key is given.
        /// </summary>
        public EndpointResult AddAmazonVirtualMachine(CloudAddVmDto input, int? conditionalApiUserId, string availabilityZone, string scriptName, string platform)
        {
            // Called before anything else; its result is not used.
            Organizations.Find(input.OrganizationId, conditionalApiUserId);
            // A missing owner returns OwnerUserRemoved before the server is contacted.
            if (DataStore.Find<UserDto>(input.OwnerId) == null)
            {
                return EndpointResult.OwnerUserRemoved;
            }
            // The OS template points to the cloud template, which supplies the image and the
            // instance type.
            var template = GetCloudTemplateById(GetCloudOsTemplateById(input.CloudOsTemplateId).CloudTemplateId);
            // The instance id is "i-" plus the first 17 hex digits of a new GUID, 19 characters in
            // all. The record starts as running.
            var vm = new AmazonVmDto
            {
                InstanceId = "i-" + Guid.NewGuid().ToString("N").Substring(0, 17),
                DisplayName = input.DisplayName,
                ProviderId = input.ProviderId,
                CloudOsTemplateId = input.CloudOsTemplateId,
                OrganizationId = input.OrganizationId,
                OwnerId = input.OwnerId,
                Platform = platform,
                PowerStatus = Running,
                KeyName = input.KeyName,
                VirtualMachineImage = new VirtualMachineImageDto { ImageId = template.ImageId, Created = DateTime.UtcNow }
            };
            // The server command runs before the insert, so if it throws, no record is stored.
            // PublicKeyMaterial, when given, is decoded from base64 and passed to
            // AWSActions.NewPasswordData; without it, no password data is sent.
            ManagedServers.Run(ManagedServers.Aws, "New-EC2Instance", new
            {
                Identity = vm.InstanceId,
                template.ImageId,
                template.InstanceType,
                input.KeyName,
                Name = input.DisplayName,
                AvailabilityZone = availabilityZone,
                UserData = scriptName,
                State = Running,
                PasswordData = input.PublicKeyMaterial == null ? null : AWSActions.NewPasswordData(HelperMethods.DecodeFrom64(input.PublicKeyMaterial))
            });
            DataStore.Insert(vm);
            return EndpointResult.Success;
        }

        public AmazonVmDto GetVmById(int virtualMachineId)
        {
            // GetCloudVmDetailById and the scoped overload test for a missing record themselves
            // before calling here.
            var vm = QueryExtensions.Found(DataStore.Find<AmazonVmDto>(virtualMachineId), "Virtual machine");
            var organization = DataStore.Find<OrganizationDto>(vm.OrganizationId);
            vm.Owner = DataStore.Find<UserDto>(vm.OwnerId);
            // CreatedBy is the organization's conditional user. If the organization has none or is
            // missing, it is the id of the first administrator the store returns.
            vm.Organization = new CloudVmOrganizationDto
            {
                Id = vm.OrganizationId,
                CreatedBy = organization != null && organization.ConditionalApiUserId != null
                    ? organization.ConditionalApiUserId.Value
                    : DataStore.Find<UserDto>(u => u.IsAdmin).Id
            };
            vm.OsCloudTemplate = GetCloudOsTemplateById(vm.CloudOsTemplateId);
            return vm;
        }

        public AmazonVmDto GetVmById(int virtualMachineId, int apiUserId, int? conditionalApiUserId)
        {
            var vm = DataStore.Find<AmazonVmDto>(virtualMachineId);
            // Returns null both for a missing machine and for one outside the caller's scope.
            return vm != null && InScope(vm, conditionalApiUserId) ? GetVmById(virtualMachineId) : null;
        }

        public AmazonVmDto GetCloudVmDetailById(int virtualMachineId)
        {
            return DataStore.Find<AmazonVmDto>(virtualMachineId) == null ? null : GetVmById(virtualMachineId);
        }

        /// <summary>
        /// Renames the instance (its Name tag) and gives it to the owner.
        /// </summary>
        public EndpointResult UpdateVm(int virtualMachineId, CloudAddVmDto input, int? conditionalApiUserId, int apiUserId)
        {
            var vm = GetVmById(virtualMachineId);
            // Out of scope is reported as not found, by exception; DeleteAmazonVm returns
            // ServerNotOwnedToUser instead.
            if (!InScope(vm, conditionalApiUserId))
            {
                throw new SystemLevelException("Virtual machine not found.", ErrorCodes.NotFound);
            }
            if (DataStore.Find<UserDto>(input.OwnerId) == null)
            {
                return EndpointResult.OwnerUserRemoved;
            }
            // The Name tag changes on the server before the record, so a failed tag leaves the
            // record unchanged.
            ManagedServers.Run(ManagedServers.Aws, "New-EC2Tag", new { Identity = vm.InstanceId, Name = input.DisplayName });
            vm.DisplayName = input.DisplayName;
            vm.OwnerId = input.OwnerId;
            DataStore.Update(vm);
            return EndpointResult.Success;
        }

        /// <summary>
        /// Terminates the instance and deletes its snapshots.
        /// </summary>
        public EndpointResult DeleteAmazonVm(int virtualMachineId, int? conditionalApiUserId)
        {
            var vm = GetVmById(virtualMachineId);
            if (!InScope(vm, conditionalApiUserId))
            {
                return EndpointResult.ServerNotOwnedToUser;
            }
            // Snapshots go first, each removed on the server and in the store. Then the instance
            // is terminated and its record deleted.
            foreach (var snapshot in GetSnapShots(virtualMachineId))
            {
                DeleteSnapShot(virtualMachineId, snapshot.Id);
            }
            ManagedServers.Run(ManagedServers.Aws, "Remove-EC2Instance", new { Identity = vm.InstanceId });
            DataStore.Delete<AmazonVmDto>(virtualMachineId);
            return EndpointResult.Success;
        }

        public PagedResultDto<AmazonVmDto> GetAmazonVmList(CloudVirtualMachineSearchDto searchDto, int apiUserId, int? conditionalApiUserId)
        {
            // Organizations.Find runs before the query; its result is not used.
            Organizations.Find(searchDto.OrganizationId, conditionalApiUserId);
            return QueryExtensions.Paged(DataStore.Where<AmazonVmDto>(v => v.OrganizationId == searchDto.OrganizationId && v.DisplayName.Matches(searchDto.SearchTerm)), searchDto);
        }

        public EndpointResult StartVm(int virtualMachineId)
        {
            // Start needs a stopped machine. Reboot needs a running one and leaves it running.
            // Shutdown takes a running machine to stopped.
            return Power(virtualMachineId, Stopped, "Start-EC2Instance", Running);
        }

        public EndpointResult RebootVm(int virtualMachineId)
        {
            return Power(virtualMachineId, Running, "Restart-EC2Instance", Running);
        }

        public EndpointResult ForceShutDownVm(int virtualMachineId)
        {
            return Power(virtualMachineId, Running, "Stop-EC2Instance", Stopped);
        }

        public EndpointResult TransferVm(int virtualMachineId, int ownerUserId, bool changeOrganization)
        {
            var vm = GetVmById(virtualMachineId);
            var owner = DataStore.Find<UserDto>(ownerUserId);
            if (owner == null)
            {
                return EndpointResult.Failed;
            }
            // Takes the organization with the lowest id among those of the owner's customer. It
            // replaces the machine's organization only when changeOrganization is set and such an
            // organization exists.
            var organization = DataStore.Where<OrganizationDto>(o => o.CustomerId == owner.CustomerId).OrderBy(o => o.Id).FirstOrDefault();
            if (changeOrganization && organization != null)
            {
                vm.OrganizationId = organization.Id;
            }
            vm.OwnerId = ownerUserId;
            DataStore.Update(vm);
            return EndpointResult.Success;
        }

        public Dictionary<string, object> GetVmCurrentState(int virtualMachineId)
        {
            var vm = GetVmById(virtualMachineId);
            // Reads the live state from the server; the stored PowerStatus is not updated from it.
            var instance = ManagedServers.Run(ManagedServers.Aws, "Get-EC2Instance", new { Identity = vm.InstanceId }).Single();
            return new Dictionary<string, object> { { "VirtualMachineId", vm.Id }, { "InstanceId", vm.InstanceId }, { "State", instance["State"] } };
        }

        public List<CloudSnapShotDetailDto> GetSnapShots(int virtualMachineId)
        {
            GetVmById(virtualMachineId);
            return DataStore.Where<CloudSnapShotDetailDto>(s => s.VirtualMachineId == virtualMachineId);
        }

        /// <summary>
        /// Snapshots the instance's volume.
        /// </summary>
        public CloudSnapShotDetailDto TakeSnapShot(int virtualMachineId, CloudSnapShotDetailDto snapshot)
        {
            var vm = GetVmById(virtualMachineId);
            // Snapshot ids follow the instance pattern: "snap-" plus the first 17 hex digits of a
            // new GUID.
            snapshot.SnapshotId = "snap-" + Guid.NewGuid().ToString("N").Substring(0, 17);
            snapshot.VirtualMachineId = virtualMachineId;
            snapshot.VirtualMachineName = vm.DisplayName;
            snapshot.Created = DateTime.UtcNow;
            // The server command runs before the insert, and the inserted snapshot is what is
            // returned.
            ManagedServers.Run(ManagedServers.Aws, "New-EC2Snapshot", new { Identity = snapshot.SnapshotId, vm.InstanceId, snapshot.Description });
            return DataStore.Insert(snapshot);
        }

        /// <summary>
        /// Replaces the instance's root volume by one made from the snapshot.
        /// </summary>
        public EndpointResult ApplySnapShot(int virtualMachineId, int snapShotId)
        {
            var vm = GetVmById(virtualMachineId);
            // The snapshot must belong to this machine; another machine's snapshot id gives
            // Failed.
            var snapshot = DataStore.Find<CloudSnapShotDetailDto>(s => s.Id == snapShotId && s.VirtualMachineId == virtualMachineId);
            if (snapshot == null)
            {
                return EndpointResult.Failed;
            }
            // Only the server is told. The record's PowerStatus and the snapshot rows stay as they
            // were.
            ManagedServers.Run(ManagedServers.Aws, "New-EC2ReplaceRootVolumeTask", new { Identity = vm.InstanceId, snapshot.SnapshotId });
            return EndpointResult.Success;
        }

        public CloudSnapShotDetailDto GetSnapShotById(int snapShotId)
        {
            // Unlike the other snapshot calls, this one checks no machine.
            return DataStore.Find<CloudSnapShotDetailDto>(snapShotId);
        }

        public EndpointResult DeleteSnapShot(int virtualMachineId, int snapshotId)
        {
            // As in ApplySnapShot, the snapshot must belong to the given machine, or the result is
            // Failed and nothing is removed.
            var snapshot = DataStore.Find<CloudSnapShotDetailDto>(s => s.Id == snapshotId && s.VirtualMachineId == virtualMachineId);
            if (snapshot == null)
            {
                return EndpointResult.Failed;
            }
            ManagedServers.Run(ManagedServers.Aws, "Remove-EC2Snapshot", new { Identity = snapshot.SnapshotId });
            DataStore.Delete<CloudSnapShotDetailDto>(snapshotId);
            return EndpointResult.Success;
        }

        public ProviderDto GetProviderById(int providerId)
        {
            return QueryExtensions.Found(DataStore.Find<ProviderDto>(providerId), "Provider");
        }

        public CloudOsTemplateDto GetCloudOsTemplateById(int cloudOsTemplateId)
        {
            var template = DataStore.Find<CloudOsTemplateDto>(cloudOsTemplateId);
            if (template != null)
            {
                // The export script is attached only when the template exists; a missing template
                // returns null.
                template.ExportScript = DataStore.Find<ExportScriptDto>(template.ExportScriptId);
            }
            return template;
        }

        public ExportScriptDto GetExportScriptById(int exportScriptId, int apiUserId)
        {
            return DataStore.Find<ExportScriptDto>(exportScriptId);
        }

        public CloudTemplateDto GetCloudTemplateById(int cloudTemplateId)
        {
            return DataStore.Find<CloudTemplateDto>(cloudTemplateId);
        }

        public void AddFeatureUsage(string policy, int apiUserId, int quantity)
        {
            // Keeps one usage row per policy and user: an existing row is reused, otherwise a new
            // one is inserted first. The quantity is then added and saved, so a row at 3 with
            // quantity 2 becomes 5. A negative quantity lowers the count.
            var usage = DataStore.Find<FeatureUsageDto>(u => u.Policy == policy && u.UserId == apiUserId)
                        ?? DataStore.Insert(new FeatureUsageDto { Policy = policy, UserId = apiUserId });
            usage.Quantity += quantity;
            DataStore.Update(usage);
        }

        /// <summary>
        /// An administrator reaches every machine, a user those he owns or his organizations hold.
        /// </summary>
        private static bool InScope(AmazonVmDto vm, int? conditionalApiUserId)
        {
            var organization = DataStore.Find<OrganizationDto>(vm.OrganizationId);
            // A null conditional user means an administrator and passes at once. Otherwise the
            // owner passes, and anyone else passes only through the organization's scope check,
            // which a missing organization fails.
            return conditionalApiUserId == null || vm.OwnerId == conditionalApiUserId
                   || (organization != null && Organizations.InScope(organization, conditionalApiUserId));
        }

        /// <summary>
        /// Moves the instance from the one state to the other; Failed when it is not in the first.
        /// </summary>
        private EndpointResult Power(int virtualMachineId, string from, string command, string to)
        {
            var vm = GetVmById(virtualMachineId);
            // The recorded status decides, not the server's. Asking to start a machine stored as
            // running returns Failed without contacting the server.
            if (vm.PowerStatus != from)
            {
                return EndpointResult.Failed;
            }
            // The stored status changes only after the command returns.
            ManagedServers.Run(ManagedServers.Aws, command, new { Identity = vm.InstanceId, State = to });
            vm.PowerStatus = to;
            DataStore.Update(vm);
            return EndpointResult.Success;
        }
    }
}
