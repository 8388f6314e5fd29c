using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Models.ServerRoles;
using BRARENEX.Workflow.Apis.Models.User;
using Newtonsoft.Json;

namespace BRARENEX.Workflow.Apis.Models.CloudVirtualization
{
    /// <summary>
    /// A machine to make (or the new values of one) from a provider's OS template, in an
    /// organization, for an owner; its administrator password is encrypted with the public key of
    /// the key pair named (base64 of its PEM).
    /// </summary>
    public class CloudAddVmDto
    {
        [Required]
        public string DisplayName { get; set; }
        [Range(1, int.MaxValue)]
        public int CloudOsTemplateId { get; set; }
        [Range(1, int.MaxValue)]
        public int ProviderId { get; set; }
        [Range(1, int.MaxValue)]
        public int OrganizationId { get; set; }
        [Range(1, int.MaxValue)]
        public int OwnerId { get; set; }
        public int Quantity { get; set; } = 1;
        public string KeyName { get; set; }
        public string PublicKeyMaterial { get; set; }
    }

    public class CloudVirtualMachineSearchDto : OrganizationExistingRecipientsDto
    {
        [Range(1, int.MaxValue)]
        public int OrganizationId { get; set; }
    }

    public class TransferCloudVmDto
    {
        [Range(1, int.MaxValue)]
        public int OwnerUserId { get; set; }
    }

    /// <summary>
    /// The AWS keys and the key pair's private key (base64 of its PEM) that opens the password.
    /// </summary>
    public class FetchCloudMachinePasswordDto
    {
        public string AmazonAccessKey { get; set; }
        public string AmazonSecretKey { get; set; }
        public string AmazonPrivateKeyPair { get; set; }
    }

    /// <summary>
    /// A machine of a cloud provider (an EC2 instance); the references are filled on reading.
    /// </summary>
    public class AmazonVmDto
    {
        public int Id { get; set; }
        public string InstanceId { get; set; }
        public string DisplayName { get; set; }
        public int ProviderId { get; set; }
        public int CloudOsTemplateId { get; set; }
        public int OrganizationId { get; set; }
        public int OwnerId { get; set; }
        public string Platform { get; set; }
        public string PowerStatus { get; set; }
        public string KeyName { get; set; }
        public VirtualMachineImageDto VirtualMachineImage { get; set; }
        public List<ServerRoleDto> Roles { get; set; } = new List<ServerRoleDto>();
        [JsonIgnore]
        public UserDto Owner { get; set; }
        [JsonIgnore]
        public CloudVmOrganizationDto Organization { get; set; }
        [JsonIgnore]
        public CloudOsTemplateDto OsCloudTemplate { get; set; }
    }

    public class VirtualMachineImageDto
    {
        public string ImageId { get; set; }
        public DateTime? Created { get; set; }
    }

    /// <summary>
    /// The machine's organization and the user who made it (the administrator for his own).
    /// </summary>
    public class CloudVmOrganizationDto
    {
        public int Id { get; set; }
        public int CreatedBy { get; set; }
    }

    public class CloudVmPasswordDto
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public DateTime? Created { get; set; }
    }

    public class ProviderDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Platform { get; set; }
    }

    public class CloudOsTemplateDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int ExportScriptId { get; set; }
        public int CloudTemplateId { get; set; }
        [JsonIgnore]
        public ExportScriptDto ExportScript { get; set; }
    }

    /// <summary>
    /// The script a new machine runs first, and the administrator it signs in with.
    /// </summary>
    public class ExportScriptDto
    {
        public int Id { get; set; }
        public string ScriptName { get; set; }
        public string Login { get; set; }
    }

    /// <summary>
    /// The machine image and size of a template.
    /// </summary>
    public class CloudTemplateDto
    {
        public int Id { get; set; }
        public string Platform { get; set; }
        public string ImageId { get; set; }
        public string InstanceType { get; set; }
    }

    /// <summary>
    /// What a user used of a policy's resources.
    /// </summary>
    public class FeatureUsageDto
    {
        public int Id { get; set; }
        public string Policy { get; set; }
        public int UserId { get; set; }
        public int Quantity { get; set; }
    }
}
