/*
 * Gathers what one query needs in a single object: the entity name, the selected properties, the
 * filters and orders, two paging numbers and a result limit. Every member is a plain get/set
 * wrapper with no checks.
 */
using System.Collections.Generic;

namespace VALRELIO.Runtime.WebUI.Query
{
    [System.Diagnostics.DebuggerDisplay("queryEntity: {queryEntity} index: {index}, size: {size}, filters: [count = {filters.Count}], orders: [count = {orders.Count}]")]
    public class QueryPlan
    {
        private string queryEntity;
        /// <summary>
        /// The three lists start as null and nothing in this class creates them, so code that reads
        /// them must set them first or check for null.
        /// </summary>
        private List<QueryProperty> properties;
        private List<QueryOrder> orders;
        private List<QueryFilter> filters;

        /// <summary>
        /// The three integers start at 0 and are stored without any range check, so negative values
        /// pass through unchanged.
        /// </summary>
        private int index;
        private int size;
        private int maxResultCount;

        public string QueryEntity
        {
            get { return queryEntity; }
            set { queryEntity = value; }
        }

        public List<QueryProperty> Properties
        {
            get { return properties; }
            set { properties = value; }
        }

        public List<QueryFilter> Filters
        {
            get { return filters; }
            set { filters = value; }
        }

        public List<QueryOrder> Orders
        {
            get { return orders; }
            set { orders = value; }
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public int Size
        {
            get { return size; }
            set { size = value; }
        }

        public int MaxResultCount
        {
            get { return maxResultCount; }
            set { maxResultCount = value; }
        }
    }
}
