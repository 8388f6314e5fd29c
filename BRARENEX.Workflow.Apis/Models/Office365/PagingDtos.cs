using System.Collections.Generic;

namespace BRARENEX.Workflow.Apis.Models.Office365
{
    /// <summary>
    /// Which records a list gives: it skips Offset and gives Limit (below 1: all); with Count, the total too.
    /// </summary>
    public class PagingDto
    {
        public int Offset { get; set; }
        public int Limit { get; set; }
        public bool Count { get; set; }
    }

    public class PaginationDataModel<T>
    {
        public List<T> records { get; set; }
        public int offset { get; set; }
        public int limit { get; set; }
        public int totalCount { get; set; }
    }
}
