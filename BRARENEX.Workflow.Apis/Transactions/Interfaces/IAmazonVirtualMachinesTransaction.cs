using System.Collections.Generic;
using BRARENEX.Provisioning.Endpoints.Base;
using BRARENEX.Workflow.Apis.Models.CloudVirtualization;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.SnapShot;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// The EC2 machines of the organizations, their power and snapshots.
    /// </summary>
    public interface IAmazonVirtualMachinesTransaction
    {
        bool DoesVmNameExist(string displayName, int providerId, int virtualMachineId = 0);
        EndpointResult AddAmazonVirtualMachine(CloudAddVmDto input, int? conditionalApiUserId, string availabilityZone, string scriptName, string platform);

        /// <summary>
        /// The machine with its owner, organization and template; NotFound when there is none.
        /// </summary>
        AmazonVmDto GetVmById(int virtualMachineId);

        /// <summary>
        /// The machine when the caller reaches it, else null.
        /// </summary>
        AmazonVmDto GetVmById(int virtualMachineId, int apiUserId, int? conditionalApiUserId);
        AmazonVmDto GetCloudVmDetailById(int virtualMachineId);
        EndpointResult UpdateVm(int virtualMachineId, CloudAddVmDto input, int? conditionalApiUserId, int apiUserId);
        EndpointResult DeleteAmazonVm(int virtualMachineId, int? conditionalApiUserId);
        PagedResultDto<AmazonVmDto> GetAmazonVmList(CloudVirtualMachineSearchDto searchDto, int apiUserId, int? conditionalApiUserId);
        EndpointResult StartVm(int virtualMachineId);
        EndpointResult RebootVm(int virtualMachineId);
        EndpointResult ForceShutDownVm(int virtualMachineId);

        /// <summary>
        /// Gives the machine to the user; into the user's first organization when changeOrganization.
        /// </summary>
        EndpointResult TransferVm(int virtualMachineId, int ownerUserId, bool changeOrganization);

        /// <summary>
        /// The machine's state as EC2 reports it now.
        /// </summary>
        Dictionary<string, object> GetVmCurrentState(int virtualMachineId);
        List<CloudSnapShotDetailDto> GetSnapShots(int virtualMachineId);
        CloudSnapShotDetailDto TakeSnapShot(int virtualMachineId, CloudSnapShotDetailDto snapshot);
        EndpointResult ApplySnapShot(int virtualMachineId, int snapShotId);
        CloudSnapShotDetailDto GetSnapShotById(int snapShotId);
        EndpointResult DeleteSnapShot(int virtualMachineId, int snapshotId);
    }

    public interface ICloudOsTemplatesTransaction
    {
        CloudOsTemplateDto GetCloudOsTemplateById(int cloudOsTemplateId);
    }
}
