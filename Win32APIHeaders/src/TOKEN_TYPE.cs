/*
 * Token kinds numbered from 1; TokenImpersonation implicitly takes 2.
 */
namespace Win32API.Headers
{
    public enum TOKEN_TYPE
    {
        TokenPrimary = 1,
        TokenImpersonation
    }
}
