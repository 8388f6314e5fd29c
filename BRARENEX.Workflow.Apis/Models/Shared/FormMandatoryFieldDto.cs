namespace BRARENEX.Workflow.Apis.Models.Shared
{
    /// <summary>
    /// A field that a form of the panel cannot be sent without.
    /// </summary>
    public class FormMandatoryFieldDto
    {
        public int Id { get; set; }
        public string FormName { get; set; }
        public string FieldName { get; set; }
    }
}
