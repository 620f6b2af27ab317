/*
 * A page of results: the items plus the total count across all pages.
 */
using System.Collections.Generic;

namespace MUDLibrary.GraphQL
{
    public class GraphQLQueryOffsetResponse<T>
    {
        public List<T> Items { get; set; }
        public int TotalCount { get; set; }
    }
}
