namespace BRARENEX.Web.Models.Shared
{
    /// <summary>
    /// The page of a list that is shown, 1 first, and the column it is ordered by.
    /// </summary>
    public class PaginationModel
    {
        public PaginationModel()
        {
            Page = 1;
            PageSize = 10;
        }

        public int Page { get; set; }
        public int PageSize { get; set; }
        public int PageCount { get; set; }
        public string OrderBy { get; set; }
    }

    /// <summary>
    /// A modal panel whose form is submitted by its button.
    /// </summary>
    public class ModalModel
    {
        public enum PanelColorTypes
        {
            danger
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public string IconClass { get; set; }
        public string SubmitIcon { get; set; }
        public PanelColorTypes PanelColor { get; set; }
    }
}
