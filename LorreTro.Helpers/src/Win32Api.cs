namespace LorreTro.Helpers
{
    /// <summary>
    /// Window message numbers handled in managed window procedures.
    /// </summary>
    public static class Win32Api
    {
        /// <summary>WM_MOUSEACTIVATE: the mouse was pressed in an inactive window.</summary>
        public const int WmMouseactivate = 0x21;
    }
}
