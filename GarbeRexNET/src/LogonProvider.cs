/*
 * Public enum of four logon provider choices, valued 0 through 3.
 */
using System.Security;
using System.Security.Principal;
using System.Security.Permissions;

namespace GarbeRex.NET {
    public enum LogonProvider {
        LOGON32_PROVIDER_DEFAULT = 0,
        LOGON32_PROVIDER_WINNT35 = 1,
        LOGON32_PROVIDER_WINNT40 = 2,
        LOGON32_PROVIDER_WINNT50 = 3
    }
}
