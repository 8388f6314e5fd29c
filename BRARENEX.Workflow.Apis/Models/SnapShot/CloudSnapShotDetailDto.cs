using System;

namespace BRARENEX.Workflow.Apis.Models.SnapShot
{
    /// <summary>
    /// A snapshot of a machine's volume (an EBS snapshot).
    /// </summary>
    public class CloudSnapShotDetailDto
    {
        public int Id { get; set; }
        public string SnapshotId { get; set; }
        public int VirtualMachineId { get; set; }
        public string VirtualMachineName { get; set; }
        public string Description { get; set; }
        public DateTime Created { get; set; }
    }
}
