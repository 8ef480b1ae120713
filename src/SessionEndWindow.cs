namespace PlatformHeads;

/// <summary>
/// A hidden native window that runs a callback when the shell reports that the
/// session is ending.
/// </summary>
/// <remarks>
/// Only <c>WM_ENDSESSION</c> is handled, and only when its <c>wParam</c> says the
/// session really ends. The message is terminal, so handling it has no return value
/// to get wrong; the query that could veto the ending is left alone.
/// </remarks>
public sealed class SessionEndWindow : NativeWindow, IDisposable
{
    /// <summary>The window message for a session being forced to end — user32's WM_ENDSESSION.</summary>
    private const int endSession = 0x0016;

    /// <summary>
    /// Called from the window procedure, on the thread that owns this window.
    /// </summary>
    private readonly Action ending;
    private readonly Action<Exception>? failed;

    /// <param name="ending">
    /// Runs on the thread that created the window.
    /// </param>
    /// <param name="failed">
    /// Reports a <paramref name="ending"/> throw, which would otherwise escape the
    /// window procedure.
    /// </param>
    public SessionEndWindow(Action ending, Action<Exception>? failed = null)
    {
        this.ending = ending;
        this.failed = failed;
        // CreateParams with only an empty caption (Mono's X11 driver refuses a null one) give a hidden
        // window with no size, which still receives messages sent to top-level windows.
        CreateHandle(new CreateParams { Caption = "" });
    }

    /// <inheritdoc />
    protected override void WndProc(ref Message message)
    {
        // A zero wParam means the ending was cancelled, so the callback runs only when the session
        // really ends.
        if (message.Msg == endSession && message.WParam != IntPtr.Zero)
        {
            try
            {
                ending();
            }
            catch (Exception fault)
            {
                // With no failed handler, the exception is dropped so it cannot escape the window
                // procedure.
                failed?.Invoke(fault);
            }
        }

        // Every message, this one included, still goes on to the default processing.
        base.WndProc(ref message);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Destroying the handle stops the messages; after that the callback cannot run. Mono's X11
        // driver cannot destroy a window that is no control's (it throws InvalidCastException):
        // releasing the handle stops the messages there.
        try
        {
            DestroyHandle();
        }
        catch (InvalidCastException)
        {
            ReleaseHandle();
        }
    }
}
