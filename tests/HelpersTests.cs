/*
 * Tests the helpers: SessionEndWindow is driven by calling its protected WndProc through
 * reflection with WM_ENDSESSION, MessageWait is timed with a Stopwatch, and FormsClipboard is
 * checked against the clipboard's contents.
 */
using System.Diagnostics;
using System.Reflection;

namespace PlatformHeads.Tests;

public class HelpersTests
{
  const int endSession = 0x0016;

  /// Delivers WM_ENDSESSION to the window procedure as Windows would.
  static void EndSession(SessionEndWindow window, bool ending)
  {
    // A non-zero wParam means the session really ends; zero means the ending was cancelled.
    var message = Message.Create(window.Handle, endSession, ending ? (nint)1 : IntPtr.Zero, IntPtr.Zero);
    typeof(SessionEndWindow).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(window, [message]);
  }

  [Fact]
  public void SessionEndWindow_runs_the_callback_only_when_the_session_really_ends()
  {
    var endings = 0;
    using var window = new SessionEndWindow(() => endings++);
    EndSession(window, false);
    Assert.Equal(0, endings);
    EndSession(window, true);
    Assert.Equal(1, endings);
  }

  [Fact]
  public void SessionEndWindow_hands_a_throw_to_failed_and_drops_it_without()
  {
    var thrown = new InvalidOperationException();
    Exception? reported = null;
    using var reporting = new SessionEndWindow(() => throw thrown, fault => reported = fault);
    EndSession(reporting, true);
    Assert.Same(thrown, reported);
    using var silent = new SessionEndWindow(() => throw thrown);
    // Without a failure handler the throw must not escape, since reflection would rethrow it and
    // fail the test.
    EndSession(silent, true);
  }

  [Fact]
  public void MessageWait_returns_with_or_without_a_wake_handle_and_at_once_when_negative()
  {
    using var wake = new ManualResetEvent(true);
    // The wake handle is already signalled, so this wait ends early.
    MessageWait.For(wake, TimeSpan.FromMilliseconds(20));
    var clock = Stopwatch.StartNew();
    // 1000 ticks is 0.1 ms, which is rounded up to 1 ms.
    MessageWait.For(null, TimeSpan.FromTicks(1000));
    Assert.True(clock.Elapsed >= TimeSpan.FromMilliseconds(1), $"{clock.Elapsed}");   // under 1 ms rounds up
    clock.Restart();
    MessageWait.For(null, TimeSpan.FromSeconds(-5));
    Assert.True(clock.Elapsed < TimeSpan.FromMilliseconds(50), $"{clock.Elapsed}");
  }

  [Fact]
  public void FormsClipboard_sets_the_text_and_clears_it_for_empty()
  {
    Assert.True(FormsClipboard.Set("head", out var failure));
    Assert.Null(failure);
    Assert.Equal("head", Clipboard.GetText());
    // Setting empty text clears the clipboard rather than storing an empty string.
    Assert.True(FormsClipboard.Set("", out failure));
    Assert.False(Clipboard.ContainsText());
  }
}
