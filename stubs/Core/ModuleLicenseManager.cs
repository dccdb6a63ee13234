// Stand-in for the VALRELIO encryption-lock licence check. No lock exists here: every module is refused.
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Core.EncryptionLocks
{
    public static class ModuleLicenseManager
    {
        public static void Verify(string moduleCode)
        {
            throw new ModuleLicenseException(moduleCode);
        }
    }

    public class ModuleLicenseException : VALRELIORuntimeException
    {
        public ModuleLicenseException(string moduleCode)
            : base("000001$MODULE_NOT_LICENSED", moduleCode)
        {
        }

        protected override string ErrorCodePrefix
        {
            get { return "LICENSE"; }
        }
    }
}
