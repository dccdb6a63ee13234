/*
 * Lists four kinds: brace start, filter, operator and brace end.
 */
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.WebUI.Controllers;

namespace VALRELIO.Runtime.WebUI
{
    enum FilterType
    {
        BraceStart,
        Filter,
        Operator,
        BraceEnd
    }
}
