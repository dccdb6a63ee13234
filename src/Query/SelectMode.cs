
/*
 * Two-valued mode, Inc or Exc; Inc is the default.
 */
namespace VALRELIO.Runtime.WebUI.Query
{
    public enum SelectMode
    {
        Inc,
        Exc
    }
}
