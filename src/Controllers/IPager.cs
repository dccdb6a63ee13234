/*
 * Paged result contracts: a total count plus one page of entities, either typed or untyped.
 */
using System.Collections;
using System.Collections.Generic;

namespace VALRELIO.Runtime.WebUI.Controllers
{
    public interface IPager<T> : IWebUIPager
    {
        IList<T> Entities { get; }
    }

    public interface IWebUIPager
    {
        int TotalCount { get; }

        IList Entities { get; }
    }
}
