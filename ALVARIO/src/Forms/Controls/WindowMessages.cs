namespace ALVARIO.Forms.Controls
{
    /// <summary>
    /// Window messages handled in the controls' WndProc.
    /// </summary>
    internal enum WindowMessages
    {
        TCM_ADJUSTRECT = 0x1328
    }
}
