/*
 * Impersonates a Windows account on the calling thread so that later outbound network access, such
 * as to a network share, uses that account's credentials. Each constructor reverts the thread to
 * its own identity, logs on with the new-credentials logon type, duplicates the token and
 * impersonates it. The token handles are closed inside the constructor, and only the impersonation
 * context is kept. Dispose or the finalizer undoes that context. A failed logon throws nothing and
 * leaves no context, so Dispose then does nothing.
 */
using System;
using System.Security.Principal;
using System.Security;
using System.Runtime.InteropServices;
using System.Threading;

namespace MyLogon
{
    class UserLogon : IDisposable
    {
        #region APIs
        /// <summary>
        /// Returns nonzero on success and writes the new token handle into phToken. Otherwise the
        /// token handle keeps its prior value.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int LogonUser(string lpszUserName,
            string lpszDomain, string lpszPassword,
            int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DuplicateToken(IntPtr hToken,
                    int impersonationLevel, ref IntPtr hNewToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool RevertToSelf();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);
        #endregion
        #region Constants
        const int LOGON32_LOGON_INTERACTIVE = 2;
        const int LOGON32_LOGON_NETWORK = 3;
        /// <summary>
        /// With this logon type the supplied credentials are used only for outbound network
        /// connections. The local identity of the thread stays as it was.
        /// </summary>
        const int LOGON32_LOGON_NEW_CREDENTIALS = 9;  //for impersonation

        const int LOGON32_PROVIDER_DEFAULT = 0;

        const int LOGON32_PROVIDER_WINNT35 = 1;
        const int LOGON32_PROVIDER_WINNT40 = 2;
        const int LOGON32_PROVIDER_WINNT50 = 3;
        #endregion
        /// <summary>
        /// Stays null unless LogonUser, DuplicateToken and Impersonate all succeeded. Dispose
        /// checks it for null before undoing.
        /// </summary>
        private WindowsImpersonationContext impersonationContext = null;

        // Initializes a new instance of the UserLogon class: does Windows "login" to a network share
        public UserLogon(string userName, string domain, string password)
        {
            // initialize tokens
            IntPtr tokenHandle = IntPtr.Zero, dupToken = IntPtr.Zero;

            // The && chain stops at the first failing call, so later calls never run. For example,
            // if LogonUser returns 0, DuplicateToken is skipped and dupToken stays IntPtr.Zero.
            // RevertToSelf has already run by then, so the thread has dropped any earlier
            // impersonation even when the logon fails.
            bool impersonate = RevertToSelf()
                && LogonUser(userName, domain, password, LOGON32_LOGON_NEW_CREDENTIALS,
                LOGON32_PROVIDER_DEFAULT, ref tokenHandle) != 0
                && DuplicateToken(tokenHandle, 2, ref dupToken) != 0;

            if (impersonate)
            {
                // assign the thread to the new user context
                WindowsIdentity windowsIdentity = new WindowsIdentity(dupToken);
                // Impersonation takes effect from here and lasts until Undo runs in Dispose.
                this.impersonationContext = windowsIdentity.Impersonate();
                windowsIdentity.Dispose();

                if (impersonationContext != null)
                {
                    // Makes Thread.CurrentPrincipal resolve to a WindowsPrincipal for threads in
                    // this application domain.
                    System.AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);
                }
                IPrincipal p = Thread.CurrentPrincipal;
                IIdentity i = p.Identity;
                // close the newly created token handles, on success
                CloseHandle(tokenHandle);
                CloseHandle(dupToken);
            }
            else
            {
                // close unadded maybe-open token handles
                if (tokenHandle != IntPtr.Zero)
                    CloseHandle(tokenHandle);

                // In the failure path either handle may be zero, depending on which call stopped
                // the chain. Only nonzero handles are closed.
                if (dupToken != IntPtr.Zero)
                    CloseHandle(dupToken);
            }
        }

        /// <summary>
        /// Follows the same steps as the three-argument constructor, but with the account, domain
        /// and password fixed in code.
        /// </summary>
        public UserLogon()
        {
            // initialize tokens
            IntPtr tokenHandle = new IntPtr(0);
            IntPtr dupToken = new IntPtr(0);

            // logon through which user?
            string user = "uploaduser";
            string domain = "EXAMPLEDOMAIN";
            string pass = "<password>";

            bool impersonate = RevertToSelf() &&
            LogonUser(user, domain, pass, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_DEFAULT, ref tokenHandle) != 0 &&
            DuplicateToken(tokenHandle, 2, ref dupToken) != 0;

            if (impersonate)
            {
                // assign the thread to the new user context
                WindowsIdentity windowsIdentity = new WindowsIdentity(dupToken);
                this.impersonationContext = windowsIdentity.Impersonate();
                windowsIdentity.Dispose();

                if (this.impersonationContext != null)
                {
                    System.AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);
                }
                IPrincipal p = Thread.CurrentPrincipal;
                IIdentity i = p.Identity;
                // close the newly created token handles, on success
                CloseHandle(tokenHandle);
                CloseHandle(dupToken);
            }
            else
            {
                // close unadded maybe-open token handles
                if (tokenHandle != IntPtr.Zero)
                    CloseHandle(tokenHandle);

                if (dupToken != IntPtr.Zero)
                    CloseHandle(dupToken);
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~UserLogon()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Undo runs whatever the value of disposing, so the finalizer reverts the impersonation
        /// too.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // undo impersonation
            if (impersonationContext != null)
                impersonationContext.Undo();
        }
    }

}
