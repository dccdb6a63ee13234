/*
 * Holds the result shape returned to the client: the entity list and a total count. The IPagedList
 * constructor takes the list's Entities but leaves the count to the caller, which lets a page of
 * 20 entities report a total of 95.
 */
using System.Collections;
using System.Collections.Generic;

using VALRELIO.Runtime.WebUI.Controllers;
using VALRELIO.Runtime.Biz.Service;

namespace VALRELIO.Runtime.UI.ExtJS
{
    public class ExtJsPager : IWebUIPager
    {
        private int totalCount;
        private IList entities;

        public ExtJsPager(IList list, int totalCount)
        {
            this.entities = list;
            this.totalCount = totalCount;
        }

        public ExtJsPager(IPagedList pagedList, int totalCount)
            : this(pagedList.Entities, totalCount)
        {
        }

        public int TotalCount
        {
            get { return totalCount; }
            set { totalCount = value; }
        }

        public IList Entities
        {
            get { return entities; }
            set { entities = value; }
        }

    }

}
