/*
 * Body of a bulk permission request: a required list of permission names.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.PermissionCategory
{
    public class PermissionsInBulkDto
    {
        [Required]
        public List<string> Permissions { get; set; }
    }
}
