namespace Win32API.Headers
{
    public static class CommonHeaders
    {
        public const uint WM_WINDOWPOSCHANGING = 0x0046;
    }
}
