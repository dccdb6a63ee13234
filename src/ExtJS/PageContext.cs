/*
 * Plain data holders. ActionAuth pairs an action name with an enabled flag and is the element type
 * GetPageAuthList returns. PageContext carries user identity fields and an authorisation list.
 */
namespace VALRELIO.Runtime.WebUI.ExtJS
{
    public class ActionAuth
    {
        public string ActionName { get; set; }

        public bool Enabled { get; set; }
    }


    public class PageContext
    {
        public string UserID { get; set; }

        public string UserName { get; set; }

        public string LoginName { get; set; }

        public string[] AuthList { get; set; }
    }
}
