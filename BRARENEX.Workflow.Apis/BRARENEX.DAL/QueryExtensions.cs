using System.Collections.Generic;
using System.Linq;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.DAL
{
    public static class QueryExtensions
    {
        /// <summary>
        /// One page of the records; pages count from 1, and a page size below 1 means all records.
        /// </summary>
        public static List<T> Page<T>(this IEnumerable<T> records, int pageNo, int pageSize)
        {
            return pageSize < 1
                ? records.ToList()
                : records.Skip((System.Math.Max(pageNo, 1) - 1) * pageSize).Take(pageSize).ToList();
        }

        /// <summary>
        /// True when the keyword is empty or the text holds it, whatever the case.
        /// </summary>
        public static bool Matches(this string text, string keyword)
        {
            return string.IsNullOrEmpty(keyword)
                   || (text != null && text.IndexOf(keyword, System.StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// The records ordered by the named property, descending when the order is "desc"; an
        /// unknown or empty column leaves their order.
        /// </summary>
        public static IEnumerable<T> SortBy<T>(this IEnumerable<T> records, string column, string order)
        {
            var property = string.IsNullOrEmpty(column)
                ? null
                : typeof(T).GetProperty(column, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            if (property == null)
            {
                return records;
            }
            return string.Equals(order, "desc", System.StringComparison.OrdinalIgnoreCase)
                ? records.OrderByDescending(r => property.GetValue(r))
                : records.OrderBy(r => property.GetValue(r));
        }

        /// <summary>
        /// One sorted page of the records, with the number of all of them.
        /// </summary>
        public static PagedResultDto<T> Paged<T>(List<T> found, int pageNo, int pageSize, string sortColumn, string sortOrder)
        {
            return new PagedResultDto<T> { Items = found.SortBy(sortColumn, sortOrder).Page(pageNo, pageSize), TotalCount = found.Count };
        }

        public static PagedResultDto<T> Paged<T>(List<T> found, OrganizationExistingRecipientsDto search)
        {
            return Paged(found, search.PageNo, search.PageSize, search.SortColumn, search.SortOrder);
        }

        /// <summary>
        /// The record; a not-found error naming what was sought when there is none.
        /// </summary>
        public static T Found<T>(T record, string what) where T : class
        {
            if (record == null)
            {
                throw new SystemLevelException(what + " not found.", ErrorCodes.NotFound);
            }
            return record;
        }
    }
}
