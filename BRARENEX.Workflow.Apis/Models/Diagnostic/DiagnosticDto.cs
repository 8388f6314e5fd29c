namespace BRARENEX.Workflow.Apis.Models.Diagnostic
{
    /// <summary>
    /// One check of a diagnostic: what was checked, OK or Failed, and what was found.
    /// </summary>
    public class DiagnosticDto
    {
        public const string Ok = "OK";
        public const string Failed = "Failed";

        public string Name { get; set; }
        public string Status { get; set; }
        public string Detail { get; set; }

        public static DiagnosticDto Check(string name, bool ok, string detail)
        {
            return new DiagnosticDto { Name = name, Status = ok ? Ok : Failed, Detail = detail };
        }
    }
}
