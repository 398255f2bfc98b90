/* Stand-in for the Windows advapi32 logon calls that MyLogon.UserLogon makes. The network logon
 * is a sign-in service and is not rebuilt: RevertToSelf succeeds and LogonUser always refuses,
 * so UserLogon goes on without impersonation. Mono finds it as libadvapi32.so. */
int RevertToSelf(void)
{
    return 1;
}

int LogonUser(const char *user, const char *domain, const char *password, int type, int provider,
              void **token)
{
    return 0;
}

int DuplicateToken(void *token, int level, void **newToken)
{
    return 0;
}
