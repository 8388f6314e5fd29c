/*
 * Exposes the amazon/virtual-machines HTTP routes for creating, updating, listing and deleting
 * Amazon VMs, for their snapshots and power operations, for ownership transfer and for password
 * retrieval. Nearly every route first loads the target VM through the Amazon VM transaction and
 * returns an error response if a check fails. Otherwise it hands the work to that transaction and
 * turns the EndpointResult it gets back into an HTTP status. Creation first resolves an OS
 * template, export script and cloud template through the provider transaction, then adds the VM
 * and records feature usage. Update and transfer send an ownership-change mail once they succeed.
 * Delete first checks server roles when the VM and its provider are both on the Healthcare
 * platform. Dependencies are injected once into read-only fields, and the controller keeps no
 * per-request state of its own.
 */
using BRARENEX.Common.Constants;
using BRARENEX.Common.Helpers;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models.CloudVirtualization;
using BRARENEX.Workflow.Apis.Models.SnapShot;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Common.Logging;
using BRARENEX.Common.Models;
using BRARENEX.Provisioning.Endpoints.Base;
using BRARENEX.Workflow.Amazon;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Amazon Vm Controller
    /// </summary>
    [System.Web.Http.RoutePrefix("amazon/virtual-machines")]
    [ValidateRights]
    public class AmazonVirtualMachineController : BaseController
    {
        /// <summary>
        /// Used by the details and list routes to validate the caller against the organization of
        /// the VM or of the search.
        /// </summary>
        private readonly IUserPermissionsTransaction _userPermissionTransaction;
        /// <summary>
        /// Central dependency: every route reads or changes VMs and snapshots through it, and most
        /// routes use its caller-scoped GetVmById as their first guard.
        /// </summary>
        private readonly IAmazonVirtualMachinesTransaction _amazonvirtualMachinesTransaction;
        /// <summary>
        /// Consulted only when deleting a VM whose record and provider are both on the Healthcare
        /// platform, to check its server roles.
        /// </summary>
        private readonly IServersTransaction _serversTransaction;
        /// <summary>
        /// Called only after a successful delete.
        /// </summary>
        private readonly ICloudOsTemplatesTransaction _osCloudTemplatesTransaction;
        /// <summary>
        /// Resolves the new owner and the organization creator, whose details address the transfer
        /// mail.
        /// </summary>
        private readonly IUserTransaction _userTransaction;
        /// <summary>
        /// Sends the transfer notification after a successful transfer, or after a successful
        /// update that changed the owner.
        /// </summary>
        private readonly IEmailHelperTransaction _emailHelperTransaction;
        private readonly IServerResourcesReportTransaction _serverResourceTransaction;
        /// <summary>
        /// Supplies the OS template, export script, cloud template and provider records that the
        /// add and update routes check against.
        /// </summary>
        private readonly IProviderTransaction _providerTransaction;
        /// <summary>
        /// Records feature usage under the VirtualMachine policy, only after a successful add.
        /// </summary>
        private readonly ICResourceTransaction _cResourceTransaction;

        /// <summary>
        /// Amazon Vm Controller ctor
        /// </summary>
        /// <param name="amazonVirtualMachinesTransaction">Amazon Vm Transaction</param>
        /// <param name="userPermTransaction"></param>
        /// <param name="serversTransaction"></param>
        /// <param name="osCloudTemplatesTransaction">Os Cloud Template Transaction</param>
        /// <param name="userTransaction">User Transaction</param>
        /// <param name="emailHelperTransaction">EmailHelper Transaction</param>
        /// <param name="serverResourceTransaction">Server Resource Transaction</param>
        /// <param name="providerTransaction"></param>
        /// <param name="cResourceTransaction"></param>
        public AmazonVirtualMachineController(IAmazonVirtualMachinesTransaction amazonVirtualMachinesTransaction
            , IUserPermissionsTransaction userPermTransaction
            , IServersTransaction serversTransaction
            , ICloudOsTemplatesTransaction osCloudTemplatesTransaction
            , IUserTransaction userTransaction
            , IEmailHelperTransaction emailHelperTransaction
            , IServerResourcesReportTransaction serverResourceTransaction
            , IProviderTransaction providerTransaction
            ,ICResourceTransaction cResourceTransaction)
        {
            // Dependencies are only stored here; nothing is called or validated at construction.
            _amazonvirtualMachinesTransaction = amazonVirtualMachinesTransaction;
            _userPermissionTransaction = userPermTransaction;
            _serversTransaction = serversTransaction;
            _osCloudTemplatesTransaction = osCloudTemplatesTransaction;
            _userTransaction = userTransaction;
            _emailHelperTransaction = emailHelperTransaction;
            _serverResourceTransaction = serverResourceTransaction;
            _providerTransaction = providerTransaction;
            _cResourceTransaction = cResourceTransaction;
        }

        #region Amazon VirtualMachine - Basic CRUD

        /// <summary>
        /// Add Amazon VirtualMachine 
        /// </summary>
        /// <param name="input">Amazon VirtualMachine Data</param>
        /// <returns>Success</returns>
        [HttpPost, ValidateModel, Audit("AmazonVirtualMachines", "AddAmazonVirtualMachine", "",
             "input.DisplayName"), Route("")]
        public HttpResponseMessage AddAmazonVirtualMachine(CloudAddVmDto input)
        {
            #region Get Cloud Os Template Name From Export Script Id
            // The add flow walks a chain of lookups: the OS template from the request, then its
            // export script, then its cloud template. A missing link at any step returns the same
            // InvalidOsTemplate message, so the client cannot tell which lookup failed.
            var cloudOSTemplate = _providerTransaction.GetCloudOsTemplateById(input.CloudOsTemplateId);
            if (cloudOSTemplate == null)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.InvalidOsTemplate);

            // The export script lookup is the only one in the chain that is scoped to the caller
            // through ApiUserId.
            var exportScript =
                    _providerTransaction.GetExportScriptById(cloudOSTemplate.ExportScriptId, ApiUserId);

            if (exportScript == null)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.InvalidOsTemplate);

            // The cloud template supplies the Platform value passed to AddAmazonVirtualMachine,
            // and the export script supplies its ScriptName.
            var cloudTemplate = _providerTransaction.GetCloudTemplateById(cloudOSTemplate.CloudTemplateId);
            if (cloudTemplate == null)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.InvalidOsTemplate);
            #endregion
             // Display names must be unique per provider unless the provider's platform is
             // Healthcare, where the duplicate check is skipped. The provider is dereferenced
             // without a null check, so ProviderId has to resolve to a provider.
             var provider = _providerTransaction.GetProviderById(input.ProviderId);
            if (provider.Platform != GlobalConstants.Healthcare)
            {

                if (_amazonvirtualMachinesTransaction.DoesVmNameExist(input.DisplayName, input.ProviderId))
                    return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.DuplicateDisplayName);

            }
            // The VM is created with ConditionalApiUserId as the acting user, along with the
            // script name and platform found above.
            var output = _amazonvirtualMachinesTransaction.AddAmazonVirtualMachine(input, ConditionalApiUserId,null,exportScript.ScriptName, cloudTemplate.Platform);
            // Usage grows by input.Quantity only on success. For example, a request with Quantity
            // 3 adds 3 units under the VirtualMachine policy for ApiUserId.
            if (output == EndpointResult.Success)
                _cResourceTransaction.AddFeatureUsage(GlobalConstants.Policy.VirtualMachine, ApiUserId, input.Quantity);
            // Any result other than Success becomes a 500 with a generic message, and the specific
            // EndpointResult is not passed on to the client.
            return output != EndpointResult.Success
                ? CreateErrorResponse(HttpStatusCode.InternalServerError, GlobalConstants.Messages.ServerError)
                : Ok();
        }

        /// <summary>
        /// Update Amazon Virtual Machine
        /// </summary>
        /// <param name="virtualMachineId">AmazonVirtualMachine Id</param>
        /// <param name="input">Amazon Vm Model</param>
        /// <returns>Amazon Vm Id</returns>
        [HttpPut, ValidateModel,
         Route("{virtualMachineId:int:min(1)}"), Audit("AmazonVirtualMachines", "UpdateAmazonVirtualMachine",
                      "virtualMachineId",
                      "input.DisplayName")]
        public HttpResponseMessage UpdateAmazonVirtualMachine(int virtualMachineId, CloudAddVmDto input)
        {
            // The stored VM is read before UpdateVm without caller scoping. This way amazonVm
            // still holds the previous owner when it is compared with input.OwnerId after the
            // update.
            var amazonVm = _amazonvirtualMachinesTransaction.GetVmById(virtualMachineId);

            var provider = _providerTransaction.GetProviderById(input.ProviderId);

            // The duplicate-name check runs only when neither the stored VM nor the target
            // provider is on the Healthcare platform. The current VM id goes into the check along
            // with the name and provider.
            if (amazonVm.Platform != GlobalConstants.Healthcare && provider.Platform != GlobalConstants.Healthcare)
            {

                if (_amazonvirtualMachinesTransaction.DoesVmNameExist(input.DisplayName, input.ProviderId, virtualMachineId))
                    return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.DuplicateDisplayName);

            }
            // The update receives both ConditionalApiUserId and ApiUserId.
            var output = _amazonvirtualMachinesTransaction.UpdateVm(virtualMachineId, input, ConditionalApiUserId,ApiUserId);

            // OwnerUserRemoved is the only failure mapped to a 400; every other result except
            // Success falls through to the 500 at the end.
            if (output == EndpointResult.OwnerUserRemoved)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.InvalidOwner);

            if (output == EndpointResult.Success)
            {
                // The mail is sent only when the requested owner differs from the owner read
                // before the update.
                if (amazonVm.Owner.Id != input.OwnerId) //Here amazonVm.Owner.Id and input.OwnerId may have same values 
                {
                    // The new owner's e-mail and user name are looked up only after a successful
                    // update, so a failed update sends no mail.
                    var ownerInfo = _userTransaction.GetUserDetails(input.OwnerId);

                    // The user who created the VM's organization supplies the admin address for
                    // the mail.
                    var admin = _userTransaction.GetUserDetails(amazonVm.Organization.CreatedBy);

                    _emailHelperTransaction.SendVmTransferMail(admin.Email, ownerInfo.Email,
                        ownerInfo.UserName, amazonVm.DisplayName);
                }

                return Ok();
            }
            return CreateErrorResponse(HttpStatusCode.InternalServerError, GlobalConstants.Messages.ServerError);

        }
        /// <summary>
        /// Get Amazon VirtualMachine Details
        /// </summary>
        /// <param name="virtualMachineId">AmazonVirtualMachine Id</param>
        /// <returns>Vm Model</returns>
        [HttpGet, Route("{virtualMachineId:int:min(1)}", Name = "GetAmazonVirtualMachineDetails")]
        public HttpResponseMessage GetAmazonVmDetails(int virtualMachineId)
        {
            // The caller-scoped lookup yields null when this user cannot get the VM, and that case
            // is reported as a 400.
            var vmDto = _amazonvirtualMachinesTransaction.GetVmById(virtualMachineId, ApiUserId, ConditionalApiUserId);
            if (vmDto == null)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest);

            // Permission is checked against the VM's organization. The action name passed in is
            // built from the current controller and action names.
            _userPermissionTransaction
                .ValidateUserPermission(
                    vmDto.OrganizationId,
                    BRARENEX.Common.Helpers.Helpers.GetActionName(ControllerContext.ControllerDescriptor.ControllerName,
                        ActionContext.ActionDescriptor.ActionName));

            return vmDto == null
                ? CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest)
                : Ok(vmDto);
        }

        /// <summary>
        /// Delete Amazon VirtualMachine
        /// </summary>
        /// <param name="virtualMachineId">Amazon VirtualMachine id</param>
        /// <returns>Success</returns>
        [HttpDelete, Audit("AmazonVirtualMachines", "DeleteAmazonVirtualMachine", "virtualMachineId", ""),
         Route("{virtualMachineId:int:min(1)}")]
        public HttpResponseMessage DeleteAmazonVirtualMachine(int virtualMachineId)
        {
            // The VM and its provider are read without caller scoping. Role validation applies
            // only when both report the Healthcare platform.
            var amazonVm = _amazonvirtualMachinesTransaction.GetVmById(virtualMachineId);

            var provider = _providerTransaction.GetProviderById(amazonVm.ProviderId);

            if (amazonVm.Platform == GlobalConstants.Healthcare && provider.Platform == GlobalConstants.Healthcare)
            {
                // All role ids of the VM are validated in one call, and a RoleUsedMultipleTime
                // result stops the delete before anything is removed.
                var roleIds = amazonVm.Roles.Select(e => e.Id).ToList();
                var endpointResult = _serversTransaction.ValidateServerRole(virtualMachineId, roleIds);

                if (endpointResult == EndpointResult.RoleUsedMultipleTime)
                    return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.RoleUsedMultipleTime);
            }
            // Deletion runs with ConditionalApiUserId. A VmLocked result is returned as status
            // 423, cast from its integer.
            var output = _amazonvirtualMachinesTransaction.DeleteAmazonVm(virtualMachineId, ConditionalApiUserId);

            if (output == EndpointResult.VmLocked)
                return CreateErrorResponse((HttpStatusCode)423, GlobalConstants.Messages.LockedVm);

            if (output == EndpointResult.Success)
            {
                _osCloudTemplatesTransaction.GetCloudOsTemplateById(amazonVm.CloudOsTemplateId);


                return Ok();
            }
            // ServerNotOwnedToUser maps to a 400 with the dedicated-server message, and every
            // other failure maps to a 500.
            return output == EndpointResult.ServerNotOwnedToUser
                ? CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.ErrorDeletingDedicated)
                : CreateErrorResponse(HttpStatusCode.InternalServerError, GlobalConstants.Messages.ServerError);
        }

        #endregion

        #region Amazon VirtualMachine - Special Meeting

        /// <summary>
        /// Amazon VirtualMachine List 
        /// </summary>
        /// <param name="searchDto"> Search Filter,Sort and Pagination Info</param>
        /// <returns>Amazon VirtualMachine List </returns>
        [ValidateModel, HttpGet, Route("")]
        public HttpResponseMessage ListAmazonVirtualMachines([FromUri] CloudVirtualMachineSearchDto searchDto)
        {
            // Permission is checked against the organization named in the query-string search
            // before any list is built.
            _userPermissionTransaction
                .ValidateUserPermission(searchDto.OrganizationId,
                    BRARENEX.Common.Helpers.Helpers.GetActionName(ControllerContext.ControllerDescriptor.ControllerName,
                        ActionContext.ActionDescriptor.ActionName));

            // Filtering, sorting and paging come from searchDto, and both caller ids go along so
            // the transaction can scope the list.
            return Ok(_amazonvirtualMachinesTransaction.GetAmazonVmList(searchDto, ApiUserId, ConditionalApiUserId));
        }
        #endregion

        #region Amazon VirtualMachine - Snapshot
        /// <summary>
        /// Amazon Snapshot List
        /// </summary>
        /// <param name="virtualMachineId">Amazon VirtualMachine Id</param>
        /// <returns>Amazon Snapshot List</returns>
        [HttpGet, Route("{virtualMachineId:int:min(1)}/snapshots")]
        public HttpResponseMessage ListAmazonSnapShots(int virtualMachineId)
        {
            // Every per-VM snapshot route uses the same guard: the caller-scoped VM lookup must
            // succeed before any snapshot call runs.
            if (_amazonvirtualMachinesTransaction.GetVmById(virtualMachineId, ApiUserId, ConditionalApiUserId) == null)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest);
            return Ok(_amazonvirtualMachinesTransaction.GetSnapShots(virtualMachineId));
        }

        /// <summary>
        /// Take Amazon SnapShot
        /// </summary>
        /// <param name="virtualMachineId">Amazon VirtualMachine Id</param>
        /// <param name="snapshot">Amazon Snapshot Models</param>
        /// <returns>SnapShot Details</returns>
        [HttpPut, ValidateModel, Route("{virtualMachineId:int:min(1)}/snapshots"),
         Audit("AmazonVirtualMachines", "TakeAmazonSnapShot", "virtualMachineId", "input.VirtualMachineName")]
        public HttpResponseMessage TakeAmazonSnapShot(int virtualMachineId, CloudSnapShotDetailDto snapshot)
        {
            // Whatever TakeSnapShot returns goes into the 200 body unchanged, with no success
            // check.
            if (_amazonvirtualMachinesTransaction.GetVmById(virtualMachineId, ApiUserId, ConditionalApiUserId) == null)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest);
            return Ok(_amazonvirtualMachinesTransaction.TakeSnapShot(virtualMachineId, snapshot));
        }

        /// <summary>
        /// Apply Amazon SnapShot
        /// </summary>
        /// <param name="virtualMachineId">Amazon VirtualMachine Id</param>
        /// <param name="snapShotId">Amazon SnapShot Id</param>
        /// <param name="snapshot">Amazon Snapshot model</param>
        /// <returns>SnapShot Id</returns>
        [ValidateModel, HttpPut, Route("{virtualMachineId:int:min(1)}/snapshots/{snapShotId}"),
         Audit("AmazonVirtualMachines", "ApplyAmazonSnapShot", "virtualMachineId", "input.VirtualMachineName")]
        public HttpResponseMessage ApplyAmazonSnapShot(int virtualMachineId, int snapShotId, CloudSnapShotDetailDto snapshot)
        {
            if (_amazonvirtualMachinesTransaction.GetVmById(virtualMachineId, ApiUserId, ConditionalApiUserId) == null)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest);
            // The request body is bound and validated but not passed on; only the VM and snapshot
            // ids reach ApplySnapShot. Any non-success result becomes a generic 400.
            var output = _amazonvirtualMachinesTransaction.ApplySnapShot(virtualMachineId, snapShotId);
            return output == EndpointResult.Success
                ? Ok()
                : CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest);
        }

        /// <summary>
        /// Get Amazon SnapShot Details
        /// </summary>
        /// <param name="snapShotId">Amazon SnapShot Id</param>
        /// <returns>Amazon SnapShot model</returns>
        [ValidateModel, Audit("AmazonVirtualMachines", "GetAmazonSnapShotDetail", "", "input.VirtualMachineName"),
         HttpGet, Route("snapshots/{snapShotId:int:min(1)}")]
        public HttpResponseMessage GetAmazonSnapShotDetail(int snapShotId)
        {
            // This route looks up the snapshot by its id alone, with no VM or caller-scoped lookup
            // before it. A null result is reported as a 400.
            var snapshot = _amazonvirtualMachinesTransaction.GetSnapShotById(snapShotId);
            return snapshot == null
                ? CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest)
                : Ok(snapshot);
        }

        /// <summary>
        /// Delete Amazon Snapshot
        /// </summary>
        /// <param name="virtualMachineId">Amazon VirtualMachine ID</param>
        /// <param name="snapshotId">Amazon Snapshot id</param>
        /// <returns>Success</returns>
        [HttpDelete, Route("{virtualMachineId:int:min(1)}/snapshots/{snapshotId:int:min(1)}"),
         Audit("AmazonVirtualMachines", "DeleteAmazonSnapShot", "virtualMachineId", "")]
        public HttpResponseMessage DeleteAmazonSnapShot(int virtualMachineId, int snapshotId)
        {
            if (_amazonvirtualMachinesTransaction.GetVmById(virtualMachineId, ApiUserId, ConditionalApiUserId) == null)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest);
            // Any non-success result of the delete becomes a generic 400.
            var output = _amazonvirtualMachinesTransaction.DeleteSnapShot(virtualMachineId, snapshotId);
            return output == EndpointResult.Success
                ? Ok()
                : CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest);
        }
        #endregion

        #region Amazon VirtualMachine - Operations

        /// <summary>
        /// Start Amazon VirtualMachine
        /// </summary>
        /// <param name="virtualMachineId">Amazon VirtualMachine Id</param>
        /// <returns>Success</returns>
        [HttpPut, Route("{virtualMachineId:int:min(1)}/start"),
         Audit("AmazonVirtualMachines", "StartAmazonVirtualMachine", "virtualMachineId", "")]
        public HttpResponseMessage StartAmazonVirtualMachine(int virtualMachineId)
        {
            // The power routes share one pattern. First a caller-scoped lookup, then a refusal
            // with UnallocatedVm when PowerStatus equals ConstantStrings.Unassigned, then the
            // operation, with any non-success result mapped to a 400.
            var vm = _amazonvirtualMachinesTransaction.GetVmById(virtualMachineId, ApiUserId, ConditionalApiUserId);
            if (vm == null)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest);
            if (vm.PowerStatus == ConstantStrings.Unassigned)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.UnallocatedVm);

            // Reached only for a VM the caller can get and whose power status is not Unassigned.
            var output = _amazonvirtualMachinesTransaction.StartVm(virtualMachineId);
            return output == EndpointResult.Success
                ? Ok()
                : CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest);
        }

        /// <summary>
        /// Reboot Amazon VirtualMachine
        /// </summary>
        /// <param name="virtualMachineId">Amazon VirtualMachine Id</param>
        /// <returns>Success</returns>
        [HttpPut,
         Route("{virtualMachineId:int:min(1)}/reboot"),
         Audit("AmazonVirtualMachines", "RebootAmazonVirtualMachine", "virtualMachineId", "")]
        public HttpResponseMessage RebootAmazonVirtualMachine(int virtualMachineId)
        {
            // Same guards as the start route, with RebootVm as the operation.
            var vm = _amazonvirtualMachinesTransaction.GetVmById(virtualMachineId, ApiUserId, ConditionalApiUserId);
            if (vm == null)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest);
            if (vm.PowerStatus == ConstantStrings.Unassigned)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.UnallocatedVm);

            var output = _amazonvirtualMachinesTransaction.RebootVm(virtualMachineId);
            return output == EndpointResult.Success
                ? Ok()
                : CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest);
        }

        /// <summary>
        /// Shutdown Amazon VirtualMachine
        /// </summary>
        /// <param name="virtualMachineId">Amazon VirtualMachine Id</param>
        /// <returns>Success</returns>
        [HttpPut,
         Route("{virtualMachineId:int:min(1)}/shutdown"),
         Audit("AmazonVirtualMachines", "ShutdownAmazonVirtualMachine", "virtualMachineId", "")]
        public HttpResponseMessage ShutdownAmazonVirtualMachine(int virtualMachineId)
        {
            // Same guards as the start route.
            var vm = _amazonvirtualMachinesTransaction.GetVmById(virtualMachineId, ApiUserId, ConditionalApiUserId);
            if (vm == null)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest);
            if (vm.PowerStatus == ConstantStrings.Unassigned)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.UnallocatedVm);

            // This route's operation is ForceShutDownVm.
            var output = _amazonvirtualMachinesTransaction.ForceShutDownVm(virtualMachineId);
            return output == EndpointResult.Success
                ? Ok()
                : CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest);
        }
        /// <summary>
        /// Transfer Amazon VirtualMachine
        /// </summary>
        /// <param name="virtualMachineId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPut, Audit("AmazonVirtualMachines", "TransferAmazonVirtualMachine", "virtualMachineId", ""),
         Route("{virtualMachineId:int:min(1)}/transfer"), ValidateModel]
        public HttpResponseMessage TransferAmazonVirtualMachine(int virtualMachineId, TransferCloudVmDto input)
        {

            // Transfer rules: the caller must be able to get the VM, and the new owner must differ
            // from both the current owner and the caller, each case with its own message.
            var amazonVm = _amazonvirtualMachinesTransaction.GetVmById(virtualMachineId, ApiUserId, ConditionalApiUserId);
            if (amazonVm == null)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest);

            // Example: if the VM's owner id is 12 and OwnerUserId is 12, the request stops here
            // with TransferToOwnerUserId.
            if (input.OwnerUserId == amazonVm.Owner.Id)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.TransferToOwnerUserId);

            // A caller cannot transfer a VM to themselves, even when they are not its current
            // owner.
            if (input.OwnerUserId == ApiUserId)
                return CreateErrorResponse(HttpStatusCode.BadRequest,
                    GlobalConstants.Messages.TransferToCurrentUserId);
            // The transfer runs only after both owner checks pass, and the constant false is
            // passed as the third argument.
            var output = _amazonvirtualMachinesTransaction.TransferVm(virtualMachineId, input.OwnerUserId, false);

            if (output == EndpointResult.Success)
            {
                // After a successful transfer, the mail goes to the new owner, with their user
                // name, and to the user who created the VM's organization, the same step the
                // update route takes.
                var ownerInfo = _userTransaction.GetUserDetails(input.OwnerUserId);

                var admin = _userTransaction.GetUserDetails(amazonVm.Organization.CreatedBy);

                _emailHelperTransaction.SendVmTransferMail(admin.Email, ownerInfo.Email,
                    ownerInfo.UserName, amazonVm.DisplayName);

                return Ok();
            }
            // Every failure of TransferVm becomes a 400 with ErrorWhileTransfer.
            return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.ErrorWhileTransfer);
        }

        /// <summary>
        /// Get Amazon VirtualMachine Current State
        /// </summary>
        /// <param name="virtualMachineId">Amazon Virtual Machine Id</param>
        /// <returns>Amazon Virtual Machine Current State Model</returns>
        [HttpGet, Route("{virtualMachineId:int:min(1)}/state", Name = "GetAmazonVirtualMachineCurrentState")]
        public HttpResponseMessage GetAmazonVirtualMachineCurrentState(int virtualMachineId)
        {
            if (_amazonvirtualMachinesTransaction.GetVmById(virtualMachineId, ApiUserId, ConditionalApiUserId) == null)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest);
            // Reached only when the caller-scoped lookup succeeds; the state model from
            // GetVmCurrentState is returned as the body.
            return Ok(_amazonvirtualMachinesTransaction.GetVmCurrentState(virtualMachineId));
        }
        #endregion

        /// <summary>
        /// Fetch amazon machine password
        /// </summary>
        /// <param name="virtualMachineId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Route("{virtualMachineId:int:min(1)}/fetchpassword", Name = "FetchAmazonMachinePassword"), HttpPut]
        public HttpResponseMessage FetchAmazonMachinePassword(int virtualMachineId, FetchCloudMachinePasswordDto input)
        {
            //get password based on create time from amazon cloud
            var awsActions = new AWSActions(CloudProviderType.AmazonWebServices, input.AmazonAccessKey, input.AmazonSecretKey, "");

            // AWSActions has already been built from the access key and secret key in the request
            // body. This unscoped detail lookup supplies the instance id, the export script login
            // and the image creation time used below.
            var vm = _amazonvirtualMachinesTransaction.GetCloudVmDetailById(virtualMachineId);
            if (vm == null)
                return CreateErrorResponse(HttpStatusCode.BadRequest, "Machine not found.");
            // The caller-scoped lookup runs after the detail lookup, so a VM that exists but is
            // hidden from this caller still ends in a 400.
            if (_amazonvirtualMachinesTransaction.GetVmById(virtualMachineId, ApiUserId, ConditionalApiUserId) == null)
                return CreateErrorResponse(HttpStatusCode.BadRequest, GlobalConstants.Messages.BadRequest);

            // The private key arrives base64-encoded in AmazonPrivateKeyPair and is used only if
            // decoding succeeds.
            var decodedPrivateKey = "";
            try
            {
                // Any exception from decoding is caught, so a malformed key never reaches the
                // password call.
                decodedPrivateKey = HelperMethods.DecodeFrom64(input.AmazonPrivateKeyPair);
            }
            catch (System.Exception exception)
            {
                // The failure is logged with the action name and the exception, and the client
                // gets "Invalid private key" as a 400.
                Logger.Error(FailedReason.ApiEceptionMessage(BRARENEX.Common.Helpers.Helpers.GetActionName(ControllerContext.ControllerDescriptor.ControllerName, ActionContext.ActionDescriptor.ActionName), exception), exception);
                return CreateErrorResponse(HttpStatusCode.BadRequest, "Invalid private key");
            }


            // The password call uses the export script's login, the instance id, the image
            // creation time and the decoded key. Exceptions from this call are not caught in this
            // method.
            var amazonVmPassword = awsActions.GetDecryptedCloudPassword(vm.OsCloudTemplate.ExportScript.Login, vm.InstanceId,
                vm.VirtualMachineImage.Created, decodedPrivateKey);

            // The Password log entry records the action, instance id, caller and image creation
            // time, with the password shown only as asterisks. It is written through Logger.Error.
            Logger.Error(FailedReason.Password(BRARENEX.Common.Helpers.Helpers.GetActionName(ControllerContext.ControllerDescriptor.ControllerName, ActionContext.ActionDescriptor.ActionName),vm.InstanceId,ConditionalApiUserId,vm.VirtualMachineImage.Created,"******"));

            // The password from GetDecryptedCloudPassword is returned as the 200 body.
            return Ok(amazonVmPassword);

        }

        
    }
}
