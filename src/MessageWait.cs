using System.Runtime.InteropServices;

namespace PlatformHeads;

/// Waiting for the next message on the thread's queue, or for a handle, without a busy loop.
public static class MessageWait
{
  const uint allInput = 0x04FF;      // QS_ALLINPUT
  const uint inputAvailable = 0x0004; // MWMO_INPUTAVAILABLE: input already in the queue counts too.

#pragma warning disable SYSLIB1054
  [DllImport("user32.dll", ExactSpelling = true)]
  static extern uint MsgWaitForMultipleObjectsEx(uint count, ref nint handles, uint milliseconds, uint wakeMask, uint flags);
#pragma warning restore SYSLIB1054

  /// Until there is input, `wake` is signalled, or the timeout passes, whichever comes first.
  public static void For(WaitHandle? wake, TimeSpan timeout)
  {
    // Rounded up so a wait under 1 ms does not become 0; clamped so negative timeouts become 0 and
    // huge ones stay below INFINITE (0xFFFFFFFF).
    var milliseconds = (uint)Math.Ceiling(Math.Clamp(timeout.TotalMilliseconds, 0, int.MaxValue));
    if (wake is null)
    {
      // No handles are waited on, so only input or the timeout ends the wait.
      nint none = 0;
      MsgWaitForMultipleObjectsEx(0, ref none, milliseconds, allInput, inputAvailable);
    }
    else
    {
      var handle = wake.SafeWaitHandle.DangerousGetHandle();
      MsgWaitForMultipleObjectsEx(1, ref handle, milliseconds, allInput, inputAvailable);
      GC.KeepAlive(wake);   // the handle must outlive the wait
    }
  }
}
