/*
 * Serves a PaletteScrollBar to UI Automation as one root provider with five child fragments, one
 * per part in PaletteScrollBar.Parts order. The bar builds the root on the first UI Automation
 * WM_GETOBJECT request and passes each such request to Answer. The bar calls RaiseValue after each
 * value change and Release when its handle is destroyed. Range-value reads come straight from the
 * bar, and writes go through MoveBy, so they clamp and raise Scrolled like a user scroll.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PlatformHeads;

/// <summary>One scroll bar of the painted controls, answered for UI Automation, which no <see cref="Control"/> is.</summary>
[ComVisible(true)]
internal sealed class ScrollBarAutomation(PaletteScrollBar bar) : IUiaSimple, IUiaFragment, IUiaFragmentRoot, IUiaRangeValue
{
    ScrollBarPartAutomation[]? parts;
    /// <summary>
    /// Holds the value last reported, so each RaiseValue can pass the previous value along with the
    /// new one.
    /// </summary>
    double raised = bar.Value;

    /// <summary>
    /// Built on first use, in PaletteScrollBar.Parts order, so an index here matches the index a
    /// part uses for its runtime id and sibling navigation.
    /// </summary>
    ScrollBarPartAutomation[] Parts => parts ??=
        [.. PaletteScrollBar.Parts.Select(part => new ScrollBarPartAutomation(bar, this, part))];

    /// <summary>
    /// An index outside 0..4 gives null, which ends sibling navigation at either end and covers the
    /// -1 that IndexOf returns for a miss.
    /// </summary>
    public ScrollBarPartAutomation? Part(int index) => index < 0 || index >= Parts.Length ? null : Parts[index];

    // IUiaSimple
    public int ProviderOptions => Uia.ServerSideProvider | Uia.UseComThreading;
    public IUiaSimple HostProvider
    {
        // A failing HRESULT from the host lookup is thrown as an exception here rather than
        // returning a null host.
        get { Marshal.ThrowExceptionForHR(Uia.HostProvider(bar.Handle, out var host)); return host; }
    }
    public object? GetPatternProvider(int patternId)
        => patternId == Uia.RangeValuePattern ? this : null;

    public object? GetPropertyValue(int propertyId) => propertyId switch
    {
        Uia.ControlType => Uia.Type.ScrollBar,
        Uia.Name => bar.AccessibleName,
        Uia.AutomationId => bar.Name,
        Uia.Orientation => bar.Horizontal ? Uia.OrientationHorizontal : Uia.OrientationVertical,
        Uia.IsContentElement or Uia.IsKeyboardFocusable => false,
        Uia.IsControlElement => true,
        _ => null,
    };

    // IUiaFragment
    public UiaRect BoundingRectangle => new();
    public int[]? GetRuntimeId() => null;
    public IUiaFragmentRoot FragmentRoot => this;
    public object[]? GetEmbeddedFragmentRoots() => null;
    public void SetFocus() { }
    public IUiaFragment? GetFocus() => null;
    /// <summary>
    /// The root only hands out its first and last child; the parts then step between each other
    /// themselves.
    /// </summary>
    public IUiaFragment? Navigate(int direction) => direction switch
    {
        Uia.FirstChild => Parts[0],
        Uia.LastChild => Parts[^1],
        _ => null,
    };
    /// <summary>
    /// The screen point becomes a client point; a point off the bar hits None, which is not in
    /// Parts, so IndexOf gives -1, Part gives null and the bar itself answers.
    /// </summary>
    public IUiaFragment? ElementProviderFromPoint(double x, double y)
        => Part(Array.IndexOf(PaletteScrollBar.Parts, bar.Hit(bar.PointToClient(new Point((int)x, (int)y))))) ?? (IUiaFragment)this;

    // IUiaRangeValue
    public double Value => bar.Value;
    public double Minimum => 0;
    public double Maximum => bar.MaxValue;
    public double SmallChange => bar.SmallChange;
    public double LargeChange => bar.PageSize;
    public bool IsReadOnly => !bar.Enabled;
    public void SetValue(double value)
    {
        if (!bar.Enabled) throw Uia.NotEnabled();
        // The negated comparisons also reject NaN, since every comparison with NaN is false.
        if (!(value >= 0) || !(value <= bar.MaxValue)) throw new ArgumentException("Outside the range of the scroll bar", nameof(value));
        // With MaxValue 90 and Value 10, a request of 44.6 rounds to 45 and moves by 35.
        bar.MoveBy((int)Math.Round(value) - bar.Value);
    }

    /// <summary>Raise a change of the value to the clients that listen.</summary>
    public void RaiseValue()
    {
        var was = raised;
        raised = bar.Value;
        // raised is updated even when no client listens, so a later event still carries the
        // correct previous value.
        if (Uia.ClientsAreListening()) Uia.RaisePropertyChanged(this, Uia.RangeValueValue, was, raised);
    }

    /// <summary>One WM_GETOBJECT, answered for UI Automation.</summary>
    public nint Answer(nint wParam, nint lParam) => Uia.Return(bar.Handle, wParam, lParam, this);

    /// <summary>Release the provider of a window.</summary>
    public static void Release(nint window) => Uia.Return(window, 0, 0, null);
}

/// <summary>One part of a scroll bar, answered for UI Automation as a child of the bar's provider.</summary>
[ComVisible(true)]
internal sealed class ScrollBarPartAutomation(PaletteScrollBar bar, ScrollBarAutomation root, ScrollBarPart part) : IUiaSimple, IUiaFragment
{
    readonly int index = Array.IndexOf(PaletteScrollBar.Parts, part);

    // IUiaSimple
    public int ProviderOptions => Uia.ServerSideProvider | Uia.UseComThreading;
    /// <summary>
    /// A part has no window of its own, so no host provider.
    /// </summary>
    public IUiaSimple HostProvider => null!;
    public object? GetPatternProvider(int patternId) => null;
    public object? GetPropertyValue(int propertyId) => propertyId switch
    {
        Uia.ControlType => part == ScrollBarPart.Thumb ? Uia.Type.Thumb : Uia.Type.Button,
        Uia.Name => bar.PartName(part),
        _ => null,
    };

    // IUiaFragment
    public UiaRect BoundingRectangle
    {
        get
        {
            var bounds = bar.PartBounds(part);
            // A zero-length part, such as the track before a thumb at the start, reports an empty
            // rectangle instead of a point on screen.
            if (bounds.IsEmpty) return new();
            bounds = bar.RectangleToScreen(bounds);
            return new(bounds.X, bounds.Y, bounds.Width, bounds.Height);
        }
    }
    /// <summary>
    /// The part's index keeps its id distinct from its four siblings.
    /// </summary>
    public int[]? GetRuntimeId() => [Uia.AppendRuntimeId, index];
    public IUiaFragmentRoot FragmentRoot => root;
    public object[]? GetEmbeddedFragmentRoots() => null;
    public void SetFocus() { }
    public IUiaFragment? Navigate(int direction) => direction switch
    {
        Uia.Parent => root,
        Uia.NextSibling => root.Part(index + 1),
        Uia.PreviousSibling => root.Part(index - 1),
        _ => null,
    };
}
