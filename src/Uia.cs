using System.Runtime.InteropServices;

namespace PlatformHeads;

/// IRawElementProviderSimple: the provider of one UI Automation element.
[ComVisible(true), Guid("d6dd68d1-86fd-4332-8666-9abedea2d24c"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IUiaSimple
{
  int ProviderOptions { get; }
  [return: MarshalAs(UnmanagedType.IUnknown)]
  object? GetPatternProvider(int patternId);
  object? GetPropertyValue(int propertyId);
  IUiaSimple HostProvider { get; }
}

/// IRawElementProviderFragment: an element with a place in a tree of elements.
[ComVisible(true), Guid("f7063da8-8359-439c-9297-bbc5299a7d87"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IUiaFragment
{
  IUiaFragment? Navigate(int direction);
  [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)]
  int[]? GetRuntimeId();
  UiaRect BoundingRectangle { get; }
  [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN)]
  object[]? GetEmbeddedFragmentRoots();
  void SetFocus();
  IUiaFragmentRoot FragmentRoot { get; }
}

/// IRawElementProviderFragmentRoot: the element at the top of a window's tree.
[ComVisible(true), Guid("620ce2a5-ab8f-40a9-86cb-de3c75599b58"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IUiaFragmentRoot
{
  IUiaFragment? ElementProviderFromPoint(double x, double y);
  IUiaFragment? GetFocus();
}

/// IRangeValueProvider: a value that moves inside a range.
[ComVisible(true), Guid("36dc7aef-33e6-4691-afe1-2be7274b3d33"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IUiaRangeValue
{
  void SetValue(double value);
  double Value { get; }
  bool IsReadOnly { [return: MarshalAs(UnmanagedType.Bool)] get; }
  double Maximum { get; }
  double Minimum { get; }
  double LargeChange { get; }
  double SmallChange { get; }
}

/// A UiaRect: an element's bounds on screen.
[StructLayout(LayoutKind.Sequential)]
public struct UiaRect(double left, double top, double width, double height)
{
  public double Left = left, Top = top, Width = width, Height = height;
}

/// The UI Automation identifiers and UIAutomationCore calls that the providers use.
static class Uia
{
  public const int ServerSideProvider = 0x2, UseComThreading = 0x20;
  public const int RangeValuePattern = 10003;
  public const int ControlType = 30003, Name = 30005, IsKeyboardFocusable = 30009, AutomationId = 30011,
    IsControlElement = 30016, IsContentElement = 30017, Orientation = 30023, RangeValueValue = 30047;
  public const int OrientationHorizontal = 1, OrientationVertical = 2;
  public const int Parent = 0, NextSibling = 1, PreviousSibling = 2, FirstChild = 3, LastChild = 4;
  /// UiaAppendRuntimeId: a runtime id that starts with it is completed with the host window's.
  public const int AppendRuntimeId = 3;

  public static class Type
  {
    public const int Button = 50000, ScrollBar = 50014, Thumb = 50027;
  }

#pragma warning disable SYSLIB1054
  [DllImport("UIAutomationCore.dll", EntryPoint = "UiaHostProviderFromHwnd")]
  public static extern int HostProvider(nint window, [MarshalAs(UnmanagedType.Interface)] out IUiaSimple provider);
  [DllImport("UIAutomationCore.dll", EntryPoint = "UiaReturnRawElementProvider")]
  public static extern nint Return(nint window, nint wParam, nint lParam, IUiaSimple? provider);
  [DllImport("UIAutomationCore.dll", EntryPoint = "UiaClientsAreListening")]
  [return: MarshalAs(UnmanagedType.Bool)]
  public static extern bool ClientsAreListening();
  [DllImport("UIAutomationCore.dll", EntryPoint = "UiaRaiseAutomationPropertyChangedEvent")]
  public static extern int RaisePropertyChanged(IUiaSimple provider, int propertyId, object was, object now);
#pragma warning restore SYSLIB1054

  /// UIA_E_ELEMENTNOTENABLED, for a change asked of a disabled element.
  public static COMException NotEnabled() => new("The element is not enabled", unchecked((int)0x80040200));
}
