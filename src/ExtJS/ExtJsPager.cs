using System.Collections;
using System.Collections.Generic;

using VALRELIO.Runtime.WebUI.Controllers;
using VALRELIO.Runtime.Biz.Service;

namespace VALRELIO.Runtime.UI.ExtJS
{
    public class ExtJsPager : IWebUIPager
    {
        private int totalCount;
        private IList topics;

        public ExtJsPager(IList list, int totalCount)
        {
            this.topics = list;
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
            get { return topics; }
            set { topics = value; }
        }

    }

}
