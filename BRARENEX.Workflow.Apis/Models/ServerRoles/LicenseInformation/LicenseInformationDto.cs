namespace BRARENEX.Workflow.Apis.Models.ServerRoles.LicenseInformation
{
    /// <summary>
    /// The licences a server role holds.
    /// </summary>
    public class LicenseInformationDto
    {
        public int LicenseCount { get; set; }
    }
}
