using System.Drawing;

namespace PlatformHeads;

/// <summary>
/// Where a window goes back: its saved placement while the desktop still shows it,
/// and failing that the same placement moved inside the working area it overlapped
/// most.
/// </summary>
public static class WindowFit
{
    /// <summary>
    /// How far a window's top edge may sit past its working area's top and bottom and
    /// still be restored where it was saved.
    /// </summary>
    public const int EdgeSlack = 16;

    /// <summary>
    /// The smallest placement offered back at all.
    /// </summary>
    /// <remarks>
    /// A saved placement narrower or lower than this is not restored.
    /// </remarks>
    public static readonly Size SmallestRestored = new(200, 150);

    /// <summary>
    /// Where the placement lands back: the saved rectangle while the desktop will
    /// have it, otherwise moved onto the working area it overlapped most, clamped so
    /// every edge stays inside that area. <see langword="null"/> when the placement is
    /// too small or overlaps no working area.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The width clamp is what makes both horizontal edges hold and the height clamp
    /// what makes both vertical ones, so no edge of the result can sit past any edge
    /// of the area.
    /// </para>
    /// <para>
    /// Overlap alone is not enough to keep the saved rectangle: a window can keep most
    /// of its area on a display while its title bar sits out of reach, so the title
    /// bar must also lie within <see cref="EdgeSlack"/> of the area.
    /// </para>
    /// </remarks>
    public static Rectangle? Restorable(WindowPlacement saved, IReadOnlyList<Rectangle> workingAreas)
    {
        var desired = new Rectangle(saved.X, saved.Y, saved.Width, saved.Height);
        // Too small in either dimension is enough to give up.
        if (desired.Width < SmallestRestored.Width || desired.Height < SmallestRestored.Height)
        {
            return null;
        }

        Rectangle? area = null;
        // Starting at zero means an area touching the window without covering any of it is never
        // chosen; on a tie the first area in the list wins.
        long most = 0;
        foreach (var candidate in workingAreas)
        {
            var overlap = Rectangle.Intersect(candidate, desired);
            // Widened to long so big virtual desktops cannot overflow the product of width and
            // height.
            var cover = (long)overlap.Width * overlap.Height;
            if (cover > most)
            {
                most = cover;
                area = candidate;
            }
        }

        if (area is not { } chosen)
        {
            return null;
        }

        // A window covering at least half its own area was visibly on that display,
        // whatever part of it strays, and pulling it wholly inside would move or shrink
        // it needlessly — as long as its title bar is still within reach.
        if (most * 2 >= (long)desired.Width * desired.Height
            && desired.Top >= chosen.Top - EdgeSlack
            && desired.Top < chosen.Bottom - EdgeSlack)
        {
            return desired;
        }

        // Shrinking to the area first keeps the Clamp bounds in order, so its minimum is never
        // above its maximum.
        var width = Math.Min(desired.Width, chosen.Width);
        var height = Math.Min(desired.Height, chosen.Height);
        return new Rectangle(
            Math.Clamp(desired.X, chosen.Left, chosen.Right - width),
            Math.Clamp(desired.Y, chosen.Top, chosen.Bottom - height),
            width,
            height);
    }

    /// <summary>
    /// The frame the window opens at before the host has centred it: the nominal
    /// logical size at the display's scale, held inside nine tenths of the work area
    /// and no further.
    /// </summary>
    /// <remarks>
    /// One scale factor: the size is scaled by <paramref name="dpi"/> alone and only
    /// then bounded by the work area.
    /// </remarks>
    public static Size InitialClientSize(Size logical, int dpi, Size workingArea)
    {
        // Example: 800 by 600 logical at 144 dpi gives 1200 by 900; integer division rounds down.
        var scaledWidth = logical.Width * dpi / 96;
        var scaledHeight = logical.Height * dpi / 96;
        // Example: a 1920 by 1040 work area bounds the size at 1728 by 936.
        var boundedWidth = workingArea.Width * 9 / 10;
        var boundedHeight = workingArea.Height * 9 / 10;
        return new Size(Math.Min(scaledWidth, boundedWidth), Math.Min(scaledHeight, boundedHeight));
    }

    /// <summary>
    /// Where a window of this size goes on a work area: centred, its top pinned
    /// drag-bar-visible when it is taller than the area.
    /// </summary>
    public static Point Centred(Rectangle area, Size size)
    {
        // When the window is larger than the area, the offset is negative and Max pins the window
        // to the area's left or top edge. Example: a 1000 high window in a 800 high area at Y 0
        // goes to Y 0, not -100.
        return new Point(
            Math.Max(area.X, area.X + ((area.Width - size.Width) / 2)),
            Math.Max(area.Y, area.Y + ((area.Height - size.Height) / 2)));
    }
}
