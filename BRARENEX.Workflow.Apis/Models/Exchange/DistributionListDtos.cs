using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Models.Organization;

namespace BRARENEX.Workflow.Apis.Models.Exchange
{
    /// <summary>
    /// A distribution list of an organization (given by id, or by its system name); its alias is
    /// its identity on the Exchange server. CanManage tells a caller of the by-administrator
    /// search whether it may manage the list.
    /// </summary>
    public class ExchangeDistributionListDto
    {
        public ExchangeDistributionListDto()
        {
        }

        public ExchangeDistributionListDto(ExchangeDistributionListDto source, bool canManage)
        {
            DistributionListId = source.DistributionListId;
            OrganizationId = source.OrganizationId;
            OrganizationName = source.OrganizationName;
            DisplayName = source.DisplayName;
            Alias = source.Alias;
            PrimarySmtpAddress = source.PrimarySmtpAddress;
            CanManage = canManage;
        }

        [Key]
        public int DistributionListId { get; set; }
        public int OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        [Required]
        public string DisplayName { get; set; }
        public string Alias { get; set; }
        public string PrimarySmtpAddress { get; set; }
        public bool CanManage { get; set; }
    }

    /// <summary>
    /// A list made through the RALMEFEN routes, whose organization is named.
    /// </summary>
    public class RalmefenExchangeDistributionListDto : ExchangeDistributionListDto
    {
        /// <summary>
        /// The members to take off a list.
        /// </summary>
        public static ExchangeDistributionListMembersDto BuildMemberType(ExchangeRecipientListDto listDet)
        {
            return new ExchangeDistributionListMembersDto { Data = listDet.Data };
        }
    }

    /// <summary>
    /// The RALMEFEN routes name recipients by email (Data), a whole member list by addresses
    /// (List, when IsList), or one member (DisplayName, Email).
    /// </summary>
    public class RalmefenExchangeRecipientListDto
    {
        public List<ExchangeRecipientDto> Data { get; set; }
        public List<string> List { get; set; }
        public bool IsList { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
    }

    public static class RalmefenExchangeGroupDto
    {
        /// <summary>
        /// The organization's list of that alias or display name; null when there is none.
        /// </summary>
        public static Task<ExchangeDistributionListDto> GetDistributionIdAsync(string organizationName, string groupName)
        {
            var organization = DataStore.Find<OrganizationDto>(o => string.Equals(o.SystemName, organizationName, StringComparison.OrdinalIgnoreCase));
            return Task.FromResult(organization == null ? null : DataStore.Find<ExchangeDistributionListDto>(l => l.OrganizationId == organization.Id
                && (string.Equals(l.Alias, groupName, StringComparison.OrdinalIgnoreCase) || string.Equals(l.DisplayName, groupName, StringComparison.OrdinalIgnoreCase))));
        }
    }

    public class ExchangeDistributionListSearchDto
    {
        public ExchangeDistributionListSearchDto()
        {
        }

        public ExchangeDistributionListSearchDto(GetExchangeDistributionListByAdministratorDto administratorDto)
        {
            OrganizationId = administratorDto.OrganizationId;
            SearchTerm = administratorDto.SearchTerm;
            SetDefaultSortOrder();
        }

        public int OrganizationId { get; set; }
        public string SearchTerm { get; set; }
        public int PageNo { get; set; }
        public int PageSize { get; set; }
        public string SortColumn { get; set; }
        public string SortOrder { get; set; }

        public void SetDefaultSortOrder()
        {
            SortColumn = string.IsNullOrEmpty(SortColumn) ? "DisplayName" : SortColumn;
            SortOrder = string.IsNullOrEmpty(SortOrder) ? "asc" : SortOrder;
        }
    }

    public class ExchangeDistributionListsDto
    {
        public List<ExchangeDistributionListDto> List { get; set; }
        public int Count { get; set; }
    }

    /// <summary>
    /// The lists an administrator (alias or address) manages; with no administrator, all lists.
    /// </summary>
    public class GetExchangeDistributionListByAdministratorDto
    {
        public string Administrator { get; set; }
        public int OrganizationId { get; set; }
        public string SearchTerm { get; set; }
    }

    public class ExchangeBasicInfoDto : ExchangeRecipientDto
    {
    }

    public class ExchangeDistributionListMembersDto : ExchangeRecipientListDto
    {
    }

    public class ExchangeDistributionLisAdministratorsDto : ExchangeRecipientListDto
    {
    }

    public class IsUserListMemberDto
    {
        [Required]
        public string EmailAddress { get; set; }
    }

    public class AddRecipientEmailAddressDto : AddUserMailboxEmailAddressDto
    {
    }

    public class DeleteRecipientEmailAddressDto : AddUserMailboxEmailAddressDto
    {
    }

    public class SetRecipientPrimaryEmailAddressDto : SetPrimaryEmailAddressDto
    {
    }

    /// <summary>
    /// A dynamic list's settings, named as Exchange names them.
    /// </summary>
    public class ExchangeDynamicListAdvPropDto
    {
        public bool HiddenFromAddressListsEnabled { get; set; }
        public bool RequireSenderAuthenticationEnabled { get; set; }
        [RegularExpression("^(Unlimited|[0-9]+(KB|MB|GB))$")]
        public string MaxReceiveSize { get; set; }
    }

    public class ExchangeDistributionListAdvancePropertiesDto : ExchangeDynamicListAdvPropDto
    {
        [RegularExpression("^(Open|Closed|ApprovalRequired)$")]
        public string MemberJoinRestriction { get; set; }
        [RegularExpression("^(Open|Closed)$")]
        public string MemberDepartRestriction { get; set; }
    }

    /// <summary>
    /// One row of a bulk create, and the list it makes; ManagingOperators and Members are aliases.
    /// </summary>
    public class ExchangeBulkDistributionDto
    {
        public int RowId { get; set; }
        public int OrganizationId { get; set; }
        [Required]
        public string DisplayName { get; set; }
        [Required]
        public string Email { get; set; }
        public string Alias { get; set; }
        public List<string> ManagingOperators { get; set; }
        public List<string> Members { get; set; }
        public bool IsDuplicateName { get; set; }
        public DateTime ValidTillDate { get; set; }
    }

    public class ExchangeBulkDistributionListDto
    {
        public int OrganizationId { get; set; }
        [Required]
        public List<ExchangeBulkDistributionDto> Emails { get; set; }
    }

    public class ExchangeRequestOutcomeDto
    {
        public int Status { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// The outcome of a bulk import and the index of the row it stopped at.
    /// </summary>
    public class ExchangeImportOutcomeDto
    {
        public int Key { get; set; }
        public ExchangeRequestOutcomeDto Value { get; set; }
    }

    /// <summary>
    /// A dynamic list: its members are the recipients its rules (an Exchange recipient filter) match.
    /// </summary>
    public class ExchangeDynamicListDto : ExchangeDistributionListDto
    {
        public List<ExchangeDynamicListRuleDto> Rules { get; set; }
    }

    /// <summary>
    /// One condition of the filter: a recipient property, an operator and a value.
    /// </summary>
    public class ExchangeDynamicListRuleDto
    {
        [Required]
        public string Property { get; set; }
        [Required]
        [RegularExpression("^-(eq|ne|like|notlike)$")]
        public string Operator { get; set; }
        public string Value { get; set; }
    }

    public class ExchangeDynamicListRuleRemoveDto : ExchangeDynamicListRuleDto
    {
    }

    /// <summary>
    /// The rules, and the recipient filter the Exchange server holds for them.
    /// </summary>
    public class ExchangeDynamicListRulesDto
    {
        [Required]
        public List<ExchangeDynamicListRuleDto> Rules { get; set; }
        public string RecipientFilter { get; set; }
    }
}
