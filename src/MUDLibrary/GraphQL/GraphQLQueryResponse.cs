/*
 * A response envelope whose property names match the ResponseType names, so a query that aliases
 * its field as one of them fills that property.
 */
using System;
using System.Collections.Generic;

namespace MUDLibrary.GraphQL
{
    public class GraphQLQueryResponse<T>
    {
        public T Single { get; set; }
        public List<T> All { get; set; }
        public GraphQLQueryOffsetResponse<T> OffsetPaging { get; set; }
        public DateTime LastModified { get; set; }
    }

    public enum ResponseType 
    { 
        Single, 
        All, 
        OffsetPaging 
    }
}
