using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PlatformHeads;

/// A scroll bar drawn from a palette, which Windows forms will not do for its own.
public class PaletteScrollBar : Control
{
    const int repeatDelay = 300;
    const int repeatInterval = 50;
    readonly Timer repeat = new();
    readonly Func<ScrollBarPalette> palette;
    readonly Orientation orientation;
    int total;
    int page = 1;
    ScrollBarPart hot;
    ScrollBarPart pressed;
    Point pointer;
    int grabbedAt;
    int wheel;
    ScrollBarAutomation? automation;

    /// <summary>Raised with the new value when the user scrolled, never when set in code.</summary>
    public event Action<int>? Scrolled;

    [System.ComponentModel.Browsable(false), System.ComponentModel.DesignerSerializationVisibility(
        System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    public int SmallChange { get; set; } = 1;

    public PaletteScrollBar(Func<ScrollBarPalette> palette, Orientation orientation = Orientation.Vertical)
    {
        this.palette = palette;
        this.orientation = orientation;
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
            | ControlStyles.ResizeRedraw, true);
        SetStyle(ControlStyles.Selectable | ControlStyles.StandardDoubleClick, false);
        TabStop = false;
        AccessibleRole = AccessibleRole.ScrollBar;
        AccessibleName = orientation.ToString();
        FitThickness();
        repeat.Tick += (_, _) => Repeat();
    }

    public int Value { get; private set; }

    /// <summary>
    /// total 100 and page 10 give 90. A total at or below the page gives 0.
    /// </summary>
    public int MaxValue => Math.Max(0, total - page);

    /// <summary>Reflect a model, without raising <see cref="Scrolled"/>.</summary>
    public void Apply(int total, int page, int value)
    {
        page = Math.Max(1, page);
        // page is at least 1 and value is kept inside 0..MaxValue. Apply updates automation but
        // never raises Scrolled.
        value = Math.Clamp(value, 0, Math.Max(0, total - page));
        if (this.total == total && this.page == page && Value == value) return;
        var moved = Value != value;
        this.total = total;
        this.page = page;
        Value = value;
        Invalidate();
        if (moved) NotifyValue();
    }

    /// <summary>Whether the bar lies horizontally.</summary>
    internal bool Horizontal => orientation == Orientation.Horizontal;

    /// <summary>The fixed extent of the bar, at the current dpi, which a scroll bar sets itself.</summary>
    int Thickness => Horizontal ? SystemInformation.GetHorizontalScrollBarHeightForDpi(this.DeviceDpi) : SystemInformation.GetVerticalScrollBarWidthForDpi(this.DeviceDpi);

    protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
    {
        // The across size is always the system thickness, whatever the caller asks for.
        if (Horizontal) base.SetBoundsCore(x, y, width, Thickness, specified | BoundsSpecified.Height);
        else base.SetBoundsCore(x, y, Thickness, height, specified | BoundsSpecified.Width);
    }

#if NET
    protected override void OnDpiChangedAfterParent(EventArgs e)
    {
        base.OnDpiChangedAfterParent(e);
        FitThickness();
        Invalidate();
    }
#endif

    void FitThickness()
    {
        if (Horizontal) Height = Thickness; else Width = Thickness;
    }

    // A horizontal bar right to left is drawn and read from the right.
    bool Mirrored => Horizontal && RightToLeft == RightToLeft.Yes;

    /// <summary>Along the scrolled axis, whatever way round it is drawn.</summary>
    int Length => Horizontal ? Width : Height;

    /// <summary>Across it.</summary>
    int Breadth => Horizontal ? Height : Width;

    /// <summary>An along-axis coordinate, so right to left reads a position from the other end of the bar.</summary>
    int Along(Point point) => Mirrored ? Width - 1 - point.X : (Horizontal ? point.X : point.Y);
    // A line or a column is drawn square, so across it an arrow is as wide as the bar is tall.
    int ArrowLength => Math.Min(Breadth, Length / 2);
    int TrackLength => Length - 2 * ArrowLength;
    // Kept grabbable at a minimum length.
    int ThumbLength => Math.Min(TrackLength, Math.Max((int)((long)TrackLength * page / Math.Max(total, page)), this.LogicalToDeviceUnits(20)));
    int Travel => TrackLength - ThumbLength;
    // While dragged, tracking the pointer rather than the value.
    int ThumbStart => pressed == ScrollBarPart.Thumb
        ? Math.Clamp(Along(pointer) - grabbedAt, ArrowLength, ArrowLength + Travel)
        : ArrowLength + (int)((long)Travel * Value / Math.Max(1, MaxValue));

    /// <summary>The part of a point, mirrored when the bar is mirrored.</summary>
    public ScrollBarPart Hit(Point point)
    {
        if (!ClientRectangle.Contains(point)) return ScrollBarPart.None;
        var along = Along(point);
        if (along < ArrowLength) return ScrollBarPart.BackArrow;
        if (along >= Length - ArrowLength) return ScrollBarPart.ForwardArrow;
        var start = ThumbStart;
        return along < start ? ScrollBarPart.BeforeThumb
            : along >= start + ThumbLength ? ScrollBarPart.AfterThumb
            : ScrollBarPart.Thumb;
    }

    protected void Press(Point point)
    {
        pointer = point;
        var part = Hit(point);
        // Taken before pressed is set, so ThumbStart still comes from Value. Dragging then keeps
        // this point of the thumb under the pointer.
        grabbedAt = Along(point) - ThumbStart;
        pressed = part;
        hot = part;
        Invalidate();
        // A press on the thumb or outside the bar neither steps nor repeats.
        if (part == ScrollBarPart.None || part == ScrollBarPart.Thumb) return;
        Step(part);
        // The first repeat waits 300 ms. Repeat then shortens the interval to 50 ms.
        repeat.Interval = repeatDelay;
        repeat.Start();
    }

    protected void MoveTo(Point point)
    {
        pointer = point;
        if (pressed == ScrollBarPart.Thumb)
        {
            // A Travel of 0 means the thumb fills the track. Nothing is set, which also avoids
            // dividing by zero.
            if (Travel > 0)
            {
                var offset = Math.Clamp(Along(point) - grabbedAt - ArrowLength, 0, Travel);
                // Rounds to the nearest value. Travel 180, MaxValue 90 and offset 45 give (4050 +
                // 90) / 180 = 23.
                Set((int)(((long)offset * MaxValue + Travel / 2) / Travel));
            }
            Invalidate();
            return;
        }
        var part = Hit(point);
        if (hot != part) { hot = part; Invalidate(); }
    }

    protected void Release()
    {
        repeat.Stop();
        if (pressed == ScrollBarPart.None) return;
        pressed = ScrollBarPart.None;
        hot = Hit(pointer);
        Invalidate();
    }

    protected void Repeat()
    {
        repeat.Interval = repeatInterval;
        // Steps only while the pointer stays over the pressed part. A track press stops once the
        // thumb reaches the pointer.
        if (Hit(pointer) == pressed) Step(pressed);
    }

    /// <summary>Each notch of the wheel scrolls three of the bar's small changes.</summary>
    public void Wheel(int delta)
    {
        // Fractions of a notch are carried between calls. Division truncates toward zero, so the
        // remainder keeps its sign. A delta of 120 with SmallChange 1 moves the value by 3 toward
        // 0. Three deltas of 40 move it by 1 each.
        wheel -= delta * SmallChange * 3;
        var notches = wheel / SystemInformation.MouseWheelScrollDelta;
        wheel -= notches * SystemInformation.MouseWheelScrollDelta;
        Set(Value + notches);
    }

    /// <summary>One notch of a trackpad's side scroll, against the way Windows reports it.</summary>
    public void Tilt(int delta) => Wheel(Mirrored ? delta : -delta);

    protected override void WndProc(ref Message m)
    {
        const int horizontalWheel = 0x020E;   // WM_MOUSEHWHEEL, delta in WParam's high word
        const int getObject = 0x003D;         // WM_GETOBJECT
        const int uiaRootObjectId = -25;      // UiaRootObjectId
        // Only the UI Automation root request is answered here. Other WM_GETOBJECT requests go to
        // the base, which serves the accessible object.
        if (m.Msg == getObject && (int)m.LParam == uiaRootObjectId)
        {
            automation ??= new ScrollBarAutomation(this);
            m.Result = automation.Answer(m.WParam, m.LParam);
            return;
        }
        if (m.Msg == horizontalWheel && Horizontal)   // a trackpad's side scroll, native on a scroll bar
        {
            // The delta is the signed high word of WParam, hence the cast to short.
            Tilt(unchecked((short)((long)m.WParam >> 16)));
            m.Result = (nint)1;
            return;
        }
        base.WndProc(ref m);
    }

    protected override void OnRightToLeftChanged(EventArgs e)
    {
        base.OnRightToLeftChanged(e);
        Invalidate();
    }

    /// <summary>Scroll as the native bar does: by page for the track, by small change for the arrows.</summary>
    internal void Step(ScrollBarPart part)
    {
        switch (part)
        {
            case ScrollBarPart.BackArrow: Set(Value - SmallChange); break;
            case ScrollBarPart.ForwardArrow: Set(Value + SmallChange); break;
            case ScrollBarPart.BeforeThumb: Set(Value - page); break;
            case ScrollBarPart.AfterThumb: Set(Value + page); break;
        }
    }

    void Set(int value)
    {
        // Scrolled is raised only here, and only for a real change after clamping.
        value = Math.Clamp(value, 0, MaxValue);
        if (Value == value) return;
        Value = value;
        Invalidate();
        NotifyValue();
        Scrolled?.Invoke(value);
    }

    // The parts in their order along the bar.
    internal readonly static ScrollBarPart[] Parts = [ScrollBarPart.BackArrow, ScrollBarPart.BeforeThumb,
        ScrollBarPart.Thumb, ScrollBarPart.AfterThumb, ScrollBarPart.ForwardArrow];

    /// <summary>The page, for automation.</summary>
    internal int PageSize => page;

    internal void MoveBy(int change) => Set(Value + change);

    /// <summary>Where a part is drawn.</summary>
    internal Rectangle PartBounds(ScrollBarPart part)
    {
        var thumb = ThumbStart;
        var after = thumb + ThumbLength;
        var tail = Length - ArrowLength;
        var (from, to) = part switch
        {
            ScrollBarPart.BackArrow => (0, ArrowLength),
            ScrollBarPart.BeforeThumb => (ArrowLength, thumb),
            ScrollBarPart.Thumb => (thumb, after),
            ScrollBarPart.AfterThumb => (after, tail),
            _ => (tail, Length),
        };
        // A zero-length part, such as the track before a thumb at the start, is given no bounds.
        return to <= from ? Rectangle.Empty : Place(from, to - from, 0, Breadth);
    }

    /// <summary>The name of a part, named the way its axis reads rather than every one "up" and "down".</summary>
    internal string PartName(ScrollBarPart part)
    {
        if (part == ScrollBarPart.Thumb) return "Position";
        var toward = part is ScrollBarPart.BackArrow or ScrollBarPart.BeforeThumb;
        var step = part is ScrollBarPart.BackArrow or ScrollBarPart.ForwardArrow;
        // Mirroring swaps sides: mirrored, the back arrow is drawn on the right and is named
        // "Column right".
        if (Horizontal) { var left = toward != Mirrored; return (step ? "Column" : "Page") + " " + (left ? "left" : "right"); }
        return (step ? "Line" : "Page") + " " + (toward ? "up" : "down");
    }

    protected override AccessibleObject CreateAccessibilityInstance() => new ScrollBarAccessibleObject(this);

    void NotifyValue()
    {
        // Without a handle there is no window for clients to hear from.
        if (!IsHandleCreated) return;
        AccessibilityNotifyClients(AccessibleEvents.ValueChange, -1);
        automation?.RaiseValue();
    }

    protected override void OnHandleDestroyed(EventArgs e)
    {
        // Released before the base destroys the handle, so Handle is still valid.
        if (automation != null) { ScrollBarAutomation.Release(Handle); automation = null; }
        base.OnHandleDestroyed(e);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left) Press(e.Location);
        base.OnMouseDown(e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        MoveTo(e.Location);
        base.OnMouseMove(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left) Release();
        base.OnMouseUp(e);
    }

    protected override void OnMouseCaptureChanged(EventArgs e)
    {
        // When capture is lost, the press ends so the repeat timer cannot keep stepping.
        if (!Capture) Release();
        base.OnMouseCaptureChanged(e);
    }

    protected override void OnVisibleChanged(EventArgs e)
    {
        // Hiding ends any press and drops any leftover wheel fraction.
        if (!Visible) { Release(); wheel = 0; }
        base.OnVisibleChanged(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        hot = ScrollBarPart.None;
        Invalidate();
        base.OnMouseLeave(e);
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        Wheel(e.Delta);
        // Marked handled so the wheel is not passed on to the parent as well.
        if (e is HandledMouseEventArgs handled) handled.Handled = true;
        base.OnMouseWheel(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var graphics = e.Graphics;
        var colors = palette();
        graphics.Clear(colors.Track);
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        var inset = this.LogicalToDeviceUnits(5);
        var thickness = Breadth - 2 * inset;
        // The thumb is inset 5 logical pixels on each side and drawn only if some thickness is
        // left.
        if (thickness > 0 && ThumbLength > 0)
        {
            using var brush = new SolidBrush(PartColor(colors, ScrollBarPart.Thumb));
            // Corners as wide as the thumb make both ends fully round.
            graphics.FillRoundedRectangle(brush, Place(ThumbStart, ThumbLength, inset, thickness),
                new Size(thickness, thickness));
        }
        DrawArrow(graphics, colors, ScrollBarPart.BackArrow, ArrowLength / 2f, -1);
        DrawArrow(graphics, colors, ScrollBarPart.ForwardArrow, Length - ArrowLength / 2f, 1);
    }

    /// <summary>A rectangle at an along-axis origin, mirrored along the axis when right to left.</summary>
    Rectangle Place(int along, int length, int across, int thickness) => Mirrored
        ? new Rectangle(Width - along - length, across, length, thickness)
        : (Horizontal ? new Rectangle(along, across, length, thickness) : new Rectangle(across, along, thickness, length));

    void DrawArrow(Graphics graphics, ScrollBarPalette colors, ScrollBarPart part, float middle, int direction)
    {
        var across = Breadth / 2f;
        var reach = Breadth * 0.24f;
        // direction sets which side the tip points to: -1 points back, 1 forward.
        var step = Breadth * 0.14f * direction;
        using var brush = new SolidBrush(PartColor(colors, part));
        graphics.FillPolygon(brush,
        [
            PlacePoint(middle - step, across - reach),
            PlacePoint(middle - step, across + reach),
            PlacePoint(middle + step, across),
        ]);
    }

    /// <summary>A point along and across the axis, mirrored along when right to left.</summary>
    PointF PlacePoint(float along, float across) => Mirrored
        ? new PointF(Width - along, across)
        : (Horizontal ? new PointF(along, across) : new PointF(across, along));

    Color PartColor(ScrollBarPalette colors, ScrollBarPart part) =>
        pressed == part || (pressed == ScrollBarPart.None && hot == part) ? colors.Hot : colors.Part;

    protected override void Dispose(bool disposing)
    {
        if (disposing) repeat.Dispose();
        base.Dispose(disposing);
    }
}

/// The accessible object of the bar, with a child for each of its parts.
internal sealed class ScrollBarAccessibleObject(PaletteScrollBar bar) : Control.ControlAccessibleObject(bar)
{
    readonly ScrollBarPartAccessibleObject[] parts = PaletteScrollBar.Parts.Select(part => new ScrollBarPartAccessibleObject(bar, part)).ToArray();

    // The accessible value is a percentage, like the native bar's.
    public override string Value
    {
        // Value 45 of MaxValue 90 reads "50".
        get => bar.MaxValue == 0 ? "0" : ((int)(100L * bar.Value / bar.MaxValue)).ToString();
        set
        {
            // Ignored when disabled or not a number. 50 percent of MaxValue 90 moves the value to
            // 45.
            if (!bar.Enabled || !int.TryParse(value, out var percent)) return;
            percent = Math.Clamp(percent, 0, 100);
            bar.MoveBy((int)Math.Round(percent * (double)bar.MaxValue / 100) - bar.Value);
        }
    }

    public override int GetChildCount() => parts.Length;
    public override AccessibleObject? GetChild(int index) =>
        index >= 0 && index < parts.Length ? parts[index] : null;
}

/// One part of the bar, as the native bar's parts are: named, placed, and stepped by its default action.
internal sealed class ScrollBarPartAccessibleObject(PaletteScrollBar bar, ScrollBarPart part) : AccessibleObject
{
    public override string Name => bar.PartName(part);
    public override Rectangle Bounds
    {
        get
        {
            var bounds = bar.PartBounds(part);
            return bounds.IsEmpty ? bounds : bar.RectangleToScreen(bounds);
        }
    }
    public override AccessibleRole Role => part == ScrollBarPart.Thumb ? AccessibleRole.Indicator : AccessibleRole.PushButton;
    public override AccessibleObject Parent => bar.AccessibilityObject;
    public override string DefaultAction => part == ScrollBarPart.Thumb ? "" : "Press";
    public override void DoDefaultAction() => bar.Step(part);
}
