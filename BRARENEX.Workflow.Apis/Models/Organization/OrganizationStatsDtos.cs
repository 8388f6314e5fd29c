/*
 * Gives the organization detail view its shape: per-organization statistics, with a list of server
 * resource reports taken from the resource report models.
 */
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Resource;
using BRARENEX.Workflow.Apis.Models.ServerResourcesReport;

namespace BRARENEX.Workflow.Apis.Models.Organization
{
    /// <summary>
    /// An organization with the count of its directory objects and the server roles it uses.
    /// </summary>
    public class OrganizationStatsDto
    {
        public OrganizationDto Organization { get; set; }
        public int UsersCount { get; set; }
        public int GroupsCount { get; set; }
        public int ContactsCount { get; set; }
        public int OrganizationalUnitsCount { get; set; }
        public int SuffixesCount { get; set; }
        public ResourceDetailsDto ResourceDetails { get; set; }
    }

    public class OrganizationDetailsViewDto
    {
        public OrganizationStatsDto OrganizationStats { get; set; }
        /// <summary>
        /// This list is null unless set, since no empty list is created by default.
        /// </summary>
        public List<ServerResourceReportDto> ServerResourceReports { get; set; }
    }
}
