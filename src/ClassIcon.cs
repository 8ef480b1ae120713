using System.Runtime.InteropServices;

namespace PlatformHeads;

/// Copies the icons a window is given through `WM_SETICON` into its window class, so that whatever
/// reads a window's icon back through the class (`GCLP_HICON` / `GCLP_HICONSM`) sees the same one.
/// When the window is destroyed, both slots are cleared again if the class still holds its icons.
sealed class ClassIcon
{
  const int destroy = 0x0002; // WM_DESTROY
  const int setIcon = 0x0080; // WM_SETICON
  const int smallKind = 0x0000; // ICON_SMALL
  const int bigKind = 0x0001; // ICON_BIG
  const int bigSlot = -14; // GCLP_HICON
  const int smallSlot = -34; // GCLP_HICONSM

  /// <summary>
  /// Each holds the last handle this window put into its class slot, or 0 when it has put none
  /// since creation or the last destroy.
  /// </summary>
  nint big, small;

  // `user32` serves 32-bit processes as `SetClassLong`; on 64-bit it is `SetClassLongPtr`.
#pragma warning disable SYSLIB1054
  [DllImport("user32.dll", EntryPoint = "SetClassLongPtrW", SetLastError = false)]
  static extern nint SetClassLongPtr(nint window, int index, nint value);
  [DllImport("user32.dll", EntryPoint = "SetClassLongW", SetLastError = false)]
  static extern uint SetClassLong(nint window, int index, int value);
  [DllImport("user32.dll", EntryPoint = "GetClassLongPtrW", SetLastError = false)]
  static extern nint GetClassLongPtr(nint window, int index);
  [DllImport("user32.dll", EntryPoint = "GetClassLongW", SetLastError = false)]
  static extern uint GetClassLong(nint window, int index);
#pragma warning restore SYSLIB1054

  public void Follow(System.Windows.Forms.Message message)
  {
    // Only handles with WParam ICON_SMALL or ICON_BIG are copied; any other kind is ignored.
    if (message.Msg == setIcon)
    {
      if (message.WParam == (nint)smallKind)
      {
        small = message.LParam;
        Set(message.HWnd, smallSlot, small);
      }
      else if (message.WParam == (nint)bigKind)
      {
        big = message.LParam;
        Set(message.HWnd, bigSlot, big);
      }
    }
    else if (message.Msg == destroy)
    {
      // The class outlives the window, so a handle this window put there must not stay behind.
      Release(message.HWnd, bigSlot, big);
      Release(message.HWnd, smallSlot, small);
      // Zeroed so a later destroy without a new WM_SETICON does not clear a handle set by another
      // window since.
      big = small = 0;
    }
  }

  // Only a handle that is still *this window's* is cleared. If something else has already taken
  // its place, the class no longer holds the one this remembers, and that slot is left alone.
  static void Release(nint window, int slot, nint icon)
  {
    if (icon != 0 && Get(window, slot) == icon) Set(window, slot, 0);
  }

  static void Set(nint window, int slot, nint icon)
  {
    // On 64-bit a handle does not fit the 32-bit setter, so the pointer-sized entry point is
    // chosen by process width.
    if (IntPtr.Size == sizeof(long)) SetClassLongPtr(window, slot, icon);
    else SetClassLong(window, slot, unchecked((int)icon));
  }

  static nint Get(nint window, int slot)
  {
    // On 32-bit the unsigned result goes through int so a handle with the top bit set sign-extends
    // the same way the value passed to Set was truncated.
    return IntPtr.Size == sizeof(long) ? GetClassLongPtr(window, slot) : unchecked((int)GetClassLong(window, slot));
  }
}
