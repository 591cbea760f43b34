/*
 * Turns the identity handed to OnAuthenticate into a WindowsPrincipal returned through the out
 * parameter, after casting it with as to WindowsIdentity.
 */
using System.Security.Principal;
using Microsoft.Samples.Runtime.Remoting.Security;

namespace LANDETRO.Journaling.Attendant.Remoting {
    public class AuthenticationHandler : IWindowsAuthentication {
        public AuthenticationHandler() { }

        public void OnAuthenticate(IIdentity identity, out IPrincipal user) {
            user = new WindowsPrincipal( identity as WindowsIdentity );
        }
    }
}
