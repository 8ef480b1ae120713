using System.ComponentModel;
using System.Diagnostics;

namespace PlatformHeads;

/// The `Form` the helper makes the lifetime promise for.
///
/// WinForms already decided what closing means, so the promise here is narrower than the contract's:
/// a Close that does not end the session is refused and recorded as a request, which the owner picks
/// up with `TakeCloseRequest`; `CloseForReal` goes through. Shutdown and Task Manager are not refused.
public class HeadForm : Form
{
  readonly Size logicalSize;
  bool sized;
  Rectangle? restored;
  bool maximized;
  bool closeRequested;
  bool closingForReal;
  WindowPlacement? settled;
  FormWindowState settledState;
  long lastFrame;
  WindowPlacement? placement;

  const int enterSizeMove = 0x0231; // WM_ENTERSIZEMOVE
  const int exitSizeMove = 0x0232;  // WM_EXITSIZEMOVE

  readonly ClassIcon classIcon = new();
  readonly System.Windows.Forms.Timer modalFrames = new() { Interval = 16 };

  public HeadForm(string title, Size logicalClientSize, WindowPlacement? placement)
  {
    Text = title;
    logicalSize = logicalClientSize;
    ClientSize = logicalClientSize;
    StartPosition = FormStartPosition.CenterScreen;
    // A saved placement is used only when WindowFit finds it restorable against the current
    // working areas; otherwise the window centres at its logical size.
    if (placement is { } saved && WindowFit.Restorable(saved, WorkingAreas()) is { } bounds)
    {
      sized = true;
      restored = bounds;
      StartPosition = FormStartPosition.Manual;
      Bounds = bounds;
      if (saved.Maximized)
      {
        maximized = true;
        WindowState = FormWindowState.Maximized;
      }
    }
    // Taken after a restored maximise, so the first OnSizeChanged does not count that state as a
    // change.
    settledState = WindowState;
    modalFrames.Tick += (_, _) => ModalFrame?.Invoke();
  }

  static List<Rectangle> WorkingAreas() => Screen.AllScreens.Select(screen => screen.WorkingArea).ToList();

  protected override void OnHandleCreated(EventArgs e)
  {
    base.OnHandleCreated(e);
    // DPI is known only once the handle exists, so an unrestored window is sized and centred here
    // rather than in the constructor.
    if (!sized)
    {
      sized = true;
      var area = Screen.FromControl(this).WorkingArea;
      ClientSize = WindowFit.InitialClientSize(logicalSize, this.DeviceDpi, area.Size);
      if (StartPosition == FormStartPosition.CenterScreen && WindowState == FormWindowState.Normal)
        Location = WindowFit.Centred(area, Size);
    }
    else if (restored is { } bounds && WindowState == FormWindowState.Normal && Bounds != bounds)
    {
      Bounds = bounds;
    }
    // Cleared so a recreated handle does not snap back to the startup bounds.
    restored = null;
  }

  /// The top-level window's frame. Null until the handle has given one; once the handle is gone,
  /// the last good frame is kept.
  [Browsable(false)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public WindowPlacement? Placement
  {
    get
    {
      if (IsHandleCreated && !IsDisposed)
      {
        // `RestoreBounds` is the frame a maximised window returns to — `Bounds` there is the work
        // area the OS gave it, never where it should open.
        var frame = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
        // A zero-sized frame is not recorded, so the last good placement survives it.
        if (frame.Width > 0 && frame.Height > 0) placement = new WindowPlacement(frame.X, frame.Y, frame.Width, frame.Height, maximized);
      }
      return placement;   // keep the last good value past the handle's destruction
    }
  }

  /// The placement recorded when the window last came to rest, handed over once.
  protected WindowPlacement? TakeSettled()
  {
    var result = settled;
    settled = null;
    return result;
  }

  protected override void OnResize(EventArgs e)
  {
    base.OnResize(e);
    // Minimising keeps the flag, so restoring from minimised returns to the state before it.
    if (WindowState != FormWindowState.Minimized) maximized = WindowState == FormWindowState.Maximized;
  }

  protected override void OnResizeEnd(EventArgs e)
  {
    base.OnResizeEnd(e);
    Settle();
  }

  protected override void OnSizeChanged(EventArgs e)
  {
    base.OnSizeChanged(e);
    // Only a state change settles here; drags and resizes settle once in OnResizeEnd instead of on
    // every step.
    if (WindowState != settledState) Settle();
  }

  protected override void OnVisibleChanged(EventArgs e)
  {
    base.OnVisibleChanged(e);
    if (!Visible) Settle();
  }

  void Settle()
  {
    settledState = WindowState;
    // The state is noted even when minimised so OnSizeChanged does not keep firing, but no
    // placement is recorded then.
    if (WindowState == FormWindowState.Minimized || !IsHandleCreated) return;
    settled = Placement;
  }

  public void ShowRestored()
  {
    Visible = true;
    if (WindowState == FormWindowState.Minimized)
      WindowState = maximized ? FormWindowState.Maximized : FormWindowState.Normal;
  }

  public void Raise()
  {
    ShowRestored();
    BringToFront();
    Activate();
  }

  /// While set, showing the window does not activate it.
  [Browsable(false)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public bool Parked { get; set; }

  protected override bool ShowWithoutActivation => Parked;

  protected bool TakeCloseRequest()
  {
    var requested = closeRequested;
    closeRequested = false;
    return requested;
  }

  public void CloseForReal()
  {
    closingForReal = true;
    Close();
  }

  protected override void OnFormClosing(FormClosingEventArgs e)
  {
    // Only shutdown and Task Manager closes pass without CloseForReal; everything else becomes a
    // request and stays open.
    if (!closingForReal && !EndsTheSession(e.CloseReason))
    {
      closeRequested = true;
      e.Cancel = true;
    }
    base.OnFormClosing(e);
  }

  public static bool EndsTheSession(CloseReason reason) =>
    reason == CloseReason.WindowsShutDown || reason == CloseReason.TaskManagerClosing;

  /// Called when the window closes because the session is ending.
  [Browsable(false)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public Action? SessionEnding { get; set; }

  protected override void OnFormClosed(FormClosedEventArgs e)
  {
    if (EndsTheSession(e.CloseReason)) SessionEnding?.Invoke();
    base.OnFormClosed(e);
  }

  /// Called on a timer while the window is being moved or sized, when the message loop is not ours.
  [Browsable(false)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public Action? ModalFrame { get; set; }

  protected void EnterModal()
  {
    // Without a ModalFrame handler the timer never starts, and an already running timer is not
    // restarted.
    if (ModalFrame != null && !modalFrames.Enabled) modalFrames.Start();
  }

  protected void ExitModal() => modalFrames.Stop();

  public void LoopReturned() => ExitModal();

  protected override void WndProc(ref Message message)
  {
    if (message.Msg == enterSizeMove) EnterModal();
    else if (message.Msg == exitSizeMove) ExitModal();
    base.WndProc(ref message);
    // Runs after base handling, so the WM_SETICON icon is copied and WM_DESTROY cleanup happens
    // once the window has processed them.
    classIcon.Follow(message);
  }

  /// True while there is work waiting, so the next frame does not wait for a message.
  [Browsable(false)]
  public virtual bool Pending => false;
  /// True while the window is animating, so a wait lasts no longer than one frame.
  protected virtual bool Animating => false;

  /// Paces the loop to at most one frame per `Pacing.Frame`, waits for input, `wake` or `timeout`,
  /// then pumps the queue.
  public void WaitForFrame(TimeSpan timeout, WaitHandle? wake)
  {
    if (!Pending)
    {
      // Capped so an animation never waits longer than one frame for input.
      if (Animating && timeout > Pacing.Frame) timeout = Pacing.Frame;
      var elapsed = Stopwatch.GetElapsedTime(lastFrame);
      if (elapsed < Pacing.Frame)
      {
        var rest = Pacing.Frame - elapsed;
        Thread.Sleep(rest);
        // The sleep counts against the timeout; a negative rest is clamped to 0 in
        // MessageWait.For.
        timeout -= rest;
      }
      MessageWait.For(wake, timeout);
    }
    // Pumps even when Pending skipped the wait, so queued messages are still handled every frame.
    Application.DoEvents();
    lastFrame = Stopwatch.GetTimestamp();
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing) modalFrames.Dispose();
    base.Dispose(disposing);
  }
}
