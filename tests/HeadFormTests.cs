/*
 * Tests HeadForm through Head, a subclass that exposes the protected hooks, while a WindowManager
 * fixture keeps openbox running so that minimising reaches the form. Send feeds messages straight
 * into WndProc, so their effects are visible at once. PumpUntil pumps the message queue for
 * effects that arrive later, such as state changes made through the window manager. The user32
 * imports read and write the window class's icon slots so the tests can check how set icons are
 * stored and cleared. The covered areas are close refusal, session-end closes, placement restore
 * and settling, frame pacing, and the ModalFrame timer.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PlatformHeads.Tests;

/// Mono learns that a window is minimised only from a window manager, so one runs while the
/// HeadForm tests do.
public sealed class WindowManager : IDisposable
{
  /// <summary>
  /// Openbox echoes a line once it has started, and stdout is redirected so the constructor can
  /// block on that line.
  /// </summary>
  readonly Process openbox = Process.Start(new ProcessStartInfo("openbox", "--startup 'echo ready'")
    { UseShellExecute = false, RedirectStandardOutput = true });

  // Returns once openbox manages the screen (or has exited because another manager does).
  public WindowManager() => openbox.StandardOutput.ReadLine();

  public void Dispose()
  {
    // Openbox may already have exited, so it is killed only if still running. WaitForExit comes
    // before Dispose so the process is reaped.
    if (!openbox.HasExited) openbox.Kill();
    openbox.WaitForExit();
    openbox.Dispose();
  }
}

public class HeadFormTests : IClassFixture<WindowManager>
{
  const int enterSizeMove = 0x0231, exitSizeMove = 0x0232, setIcon = 0x0080;
  /// <summary>
  /// The class-long indexes of the big and small icon slots, as read by GetClassLongPtrW.
  /// </summary>
  const int bigSlot = -14, smallSlot = -34;

  [DllImport("user32.dll")]
  static extern nint GetClassLongPtrW(nint window, int index);
  [DllImport("user32.dll")]
  static extern nint SetClassLongPtrW(nint window, int index, nint value);

  /// The main window as its owner's subclass holds it.
  sealed class Head(WindowPlacement? placement = null, Size? logical = null) : HeadForm("Head", logical ?? new(400, 300), placement)
  {
    /// <summary>
    /// Busy and Animated feed Pending and Animating, so the pacing tests can switch those states
    /// directly.
    /// </summary>
    public bool Busy, Animated;
    public override bool Pending => Busy;
    protected override bool Animating => Animated;
    public bool CloseRequest() => TakeCloseRequest();
    public WindowPlacement? Settled() => TakeSettled();

    /// Delivers a message to the window procedure as Windows would.
    public void Send(int msg, nint wParam = 0, nint lParam = 0)
    {
      // Builds the message for the form's own handle and calls WndProc synchronously, without the
      // queue.
      var message = Message.Create(Handle, msg, wParam, lParam);
      WndProc(ref message);
    }

    /// A close for `reason`, raised as Windows Forms raises a session-ending one.
    public void CloseFor(CloseReason reason)
    {
      // Cancel starts false. FormClosed is raised only if OnFormClosing leaves it false, as in a
      // real close.
      var closing = new FormClosingEventArgs(reason, false);
      OnFormClosing(closing);
      if (!closing.Cancel) OnFormClosed(new FormClosedEventArgs(reason));
    }
  }

  /// Pumps messages until `done` holds, for `milliseconds` at most.
  static bool PumpUntil(Func<bool> done, int milliseconds = 3000)
  {
    var clock = Stopwatch.StartNew();
    // Sleeps 10 ms between pumps. done is checked once more at the end, so a success in the last
    // pass still counts.
    while (!done() && clock.ElapsedMilliseconds < milliseconds)
    {
      Application.DoEvents();
      Thread.Sleep(10);
    }
    return done();
  }

  [Fact]
  public void Close_is_refused_and_recorded_until_CloseForReal()
  {
    using var head = new Head();
    var endings = 0;
    head.SessionEnding = () => endings++;
    head.Show();
    head.Close();
    // The window stays visible: the close is refused and recorded. A second take returns false, so
    // each request is seen once.
    Application.DoEvents();
    Assert.True(head.Visible);
    Assert.True(head.CloseRequest());
    Assert.False(head.CloseRequest());
    head.CloseForReal();
    Assert.True(head.IsDisposed);
    // A user close never calls SessionEnding.
    Assert.Equal(0, endings);
  }

  [Fact]
  public void A_session_ending_close_goes_through_and_calls_SessionEnding()
  {
    using var head = new Head();
    var endings = 0;
    head.SessionEnding = () => endings++;
    // ApplicationExitCall is not a session end: no SessionEnding call, only a recorded request.
    // The shutdown and Task Manager closes each call SessionEnding and record nothing.
    head.CloseFor(CloseReason.ApplicationExitCall);
    Assert.Equal(0, endings);
    Assert.True(head.CloseRequest());
    head.CloseFor(CloseReason.WindowsShutDown);
    head.CloseFor(CloseReason.TaskManagerClosing);
    Assert.Equal(2, endings);
    Assert.False(head.CloseRequest());
  }

  [Fact]
  public void A_restorable_placement_opens_at_its_bounds_and_maximised_again_when_saved_so()
  {
    using (var head = new Head(new(100, 80, 500, 400, false)))
    {
      head.Show();
      Assert.Equal(new Rectangle(100, 80, 500, 400), head.Bounds);
      Assert.Equal(new WindowPlacement(100, 80, 500, 400, false), head.Placement);
    }
    // Saved as maximised, the form is already Maximized before Show, yet Bounds keeps the saved
    // restore frame.
    using (var head = new Head(new(100, 80, 500, 400, true)))
    {
      Assert.Equal(FormWindowState.Maximized, head.WindowState);
      Assert.Equal(new Rectangle(100, 80, 500, 400), head.Bounds);
    }
  }

  [Fact]
  public void An_unrestorable_placement_opens_centred_at_the_logical_size()
  {
    // A saved frame of 150 by 100 against a logical size of 1600 by 1200 is expected to be
    // discarded: the client size is the one WindowFit computes for this DPI and working area.
    using var head = new Head(new(100, 80, 150, 100, false), new(1600, 1200));
    head.Show();
    var area = Screen.FromControl(head).WorkingArea;
    Assert.Equal(WindowFit.InitialClientSize(new(1600, 1200), head.DeviceDpi, area.Size), head.ClientSize);
    // Mono centres a CenterScreen form again after OnHandleCreated, rounding the other way.
    var centred = WindowFit.Centred(area, head.Size);
    // A tolerance of one pixel either way covers the second centring.
    Assert.InRange(head.Left - centred.X, -1, 1);
    Assert.InRange(head.Top - centred.Y, -1, 1);
  }

  [Fact]
  public void Placement_follows_a_move_and_the_rest_position_is_handed_over_once()
  {
    using var head = new Head();
    head.Show();
    head.Location = new(50, 60);
    var moved = new WindowPlacement(50, 60, head.Width, head.Height, false);
    // Placement follows the move at once, but Settled stays null until a size-move loop ends.
    Assert.Equal(moved, head.Placement);
    Assert.Null(head.Settled());
    head.Send(enterSizeMove);
    head.Send(exitSizeMove);
    // The rest position is handed over once; a second take is null.
    Assert.Equal(moved, head.Settled());
    Assert.Null(head.Settled());
    head.Hide();
    // Hiding hands the same placement over again.
    Assert.Equal(moved, head.Settled());
  }

  [Fact]
  public void ShowRestored_and_Raise_bring_a_minimised_window_back()
  {
    using var head = new Head();
    head.Show();
    head.WindowState = FormWindowState.Minimized;
    // Minimising goes through the window manager, so the test pumps until the state arrives.
    Assert.True(PumpUntil(() => head.WindowState == FormWindowState.Minimized));
    // Minimising settles no placement.
    Assert.Null(head.Settled());
    head.ShowRestored();
    Assert.True(PumpUntil(() => head.WindowState == FormWindowState.Normal));
    head.Hide();
    head.Raise();
    Assert.True(head.Visible);
  }

  [Fact]
  public void WaitForFrame_pumps_queued_work_and_paces_the_frames()
  {
    using var head = new Head();
    head.Show();
    var ran = 0;
    head.BeginInvoke(() => ran++);
    // The queued BeginInvoke runs inside WaitForFrame.
    head.WaitForFrame(TimeSpan.Zero, null);
    Assert.Equal(1, ran);
    var clock = Stopwatch.StartNew();
    // With nothing pending, a call lasts at least one frame; 1 ms of slack allows for timer
    // rounding.
    head.WaitForFrame(TimeSpan.Zero, null);
    Assert.True(clock.Elapsed >= Pacing.Frame - TimeSpan.FromMilliseconds(1), $"{clock.Elapsed}");
    // Pending work skips the wait but is still pumped; an animation waits one frame at most.
    head.Busy = true;
    head.BeginInvoke(() => ran++);
    clock.Restart();
    head.WaitForFrame(TimeSpan.FromSeconds(5), null);
    Assert.Equal(2, ran);
    head.Busy = false;
    head.Animated = true;
    // Both five-second waits together stay under a second: Pending skips the wait and Animating
    // caps it at one frame.
    head.WaitForFrame(TimeSpan.FromSeconds(5), null);
    Assert.True(clock.Elapsed < TimeSpan.FromSeconds(1), $"{clock.Elapsed}");
  }

  [Fact]
  public void ModalFrame_ticks_while_the_window_is_moved_until_the_loop_returns()
  {
    using var head = new Head();
    head.Show();
    var ticks = 0;
    head.Send(enterSizeMove);
    head.ModalFrame = () => ticks++;
    // ModalFrame was set only after the move began, so no ticks come until the next move starts.
    Assert.False(PumpUntil(() => ticks > 0, 200));   // no handler when the move began: no timer
    head.Send(exitSizeMove);
    head.Send(enterSizeMove);
    Assert.True(PumpUntil(() => ticks > 2));
    head.Send(exitSizeMove);
    var stopped = ticks;
    Assert.False(PumpUntil(() => ticks > stopped, 200));
    head.Send(enterSizeMove);
    Assert.True(PumpUntil(() => ticks > stopped));
    // LoopReturned stops the ticks even though a move is still open.
    head.LoopReturned();
    stopped = ticks;
    Assert.False(PumpUntil(() => ticks > stopped, 200));
  }

  [Fact]
  public void Set_icons_fill_the_class_slots_and_a_destroy_clears_only_its_own()
  {
    using var head = new Head();
    head.Show();
    var window = head.Handle;
    // From the asserts: wParam 1 fills the big slot and 0 the small one, and the 2 does not
    // displace the small one.
    head.Send(setIcon, 1, 0x1111);
    head.Send(setIcon, 0, 0x2222);
    head.Send(setIcon, 2, 0x3333);
    Assert.Equal((nint)0x1111, GetClassLongPtrW(window, bigSlot));
    Assert.Equal((nint)0x2222, GetClassLongPtrW(window, smallSlot));
    // Another window of the class puts its own small icon there.
    SetClassLongPtrW(window, smallSlot, 0x4444);
    // Disposing clears only the big slot, which still holds this window's icon, and leaves the
    // small slot that another window replaced.
    head.Dispose();
    Assert.Equal(0, GetClassLongPtrW(window, bigSlot));
    Assert.Equal((nint)0x4444, GetClassLongPtrW(window, smallSlot));
  }
}
