// Stand-in: the .NET 9 members that src/ calls and Mono's net48 assemblies lack, as C# 14 extension
// members so that src/ calls them as written. Not the real .NET code: each does the plainest work that
// Mono can do.
using System.Diagnostics;
using System.Drawing.Drawing2D;

namespace System.Windows.Forms
{
  /// .NET's HighDpiMode, with its values.
  public enum HighDpiMode { DpiUnaware, SystemAware, PerMonitor, PerMonitorV2, DpiUnawareGdiScaled }

  /// .NET's SystemColorMode, with its values.
  public enum SystemColorMode { Classic, System, Dark }

  static class FormsExtensions
  {
    extension(Application)
    {
      /// Mono's X11 driver has no DPI awareness to set: the mode is refused.
      public static bool SetHighDpiMode(HighDpiMode mode) => false;

      /// Mono paints the classic colours only: the mode is taken and nothing changes.
      public static void SetColorMode(SystemColorMode mode) { }
    }

    extension(Control control)
    {
      /// The screen's DPI as Graphics reports it.
      public int DeviceDpi
      {
        get
        {
          using var screen = Graphics.FromHwnd(IntPtr.Zero);
          return (int)Math.Round(screen.DpiX);
        }
      }

      public int LogicalToDeviceUnits(int value) => (int)Math.Round(value * control.DeviceDpi / 96.0);
    }

    extension(SystemInformation)
    {
      /// The system sizes are at 96 DPI here, so they are scaled from it.
      public static int GetVerticalScrollBarWidthForDpi(int dpi) => SystemInformation.VerticalScrollBarWidth * dpi / 96;

      public static int GetHorizontalScrollBarHeightForDpi(int dpi) => SystemInformation.HorizontalScrollBarHeight * dpi / 96;
    }

    extension(Graphics graphics)
    {
      /// Fills a rectangle whose corners are quarters of an ellipse of `corner`'s size.
      public void FillRoundedRectangle(Brush brush, Rectangle rectangle, Size corner)
      {
        var width = Math.Min(corner.Width, rectangle.Width);
        var height = Math.Min(corner.Height, rectangle.Height);
        using var path = new GraphicsPath();
        path.AddArc(rectangle.Left, rectangle.Top, width, height, 180, 90);
        path.AddArc(rectangle.Right - width, rectangle.Top, width, height, 270, 90);
        path.AddArc(rectangle.Right - width, rectangle.Bottom - height, width, height, 0, 90);
        path.AddArc(rectangle.Left, rectangle.Bottom - height, width, height, 90, 90);
        path.CloseFigure();
        graphics.FillPath(brush, path);
      }
    }
  }
}

namespace System.Diagnostics
{
  static class StopwatchExtensions
  {
    extension(Stopwatch)
    {
      /// The time since a `Stopwatch.GetTimestamp()` reading.
      public static TimeSpan GetElapsedTime(long startingTimestamp) =>
        TimeSpan.FromTicks((long)((Stopwatch.GetTimestamp() - startingTimestamp) * ((double)TimeSpan.TicksPerSecond / Stopwatch.Frequency)));
    }
  }
}

namespace System.Threading
{
  static class LockExtensions
  {
    extension(Lock gate)
    {
      /// Holds the lock until the scope is disposed.
      public Scope EnterScope()
      {
        gate.Acquire();
        return new Scope(gate);
      }
    }

    public readonly struct Scope(Lock gate) : IDisposable
    {
      public void Dispose() => gate.Release();
    }
  }
}

namespace System.Runtime.CompilerServices
{
  /// What the compiler needs for records' init accessors.
  static class IsExternalInit { }
}
