/*
 * Drives PaletteScrollBar's protected input methods through Bar, sized so that the track between
 * its square arrows is 200 long. That gives a thumb of 20 and a travel of 180. Each test checks
 * values and the list of Scrolled reports.
 */
namespace PlatformHeads.Tests;

public class PaletteScrollBarTests
{
  /// The bar as a caller's subclass drives it, pressing and dragging along its axis.
  sealed class Bar : PaletteScrollBar
  {
    public readonly List<int> Scrolls = [];

    public Bar(Orientation orientation = Orientation.Vertical)
      : base(() => new ScrollBarPalette(Color.Black, Color.Gray, Color.White), orientation) => Scrolled += Scrolls.Add;

    /// Long enough for a track of 200: a thumb of 20 for a page of 10 in 100, and a travel of 180.
    public Bar Sized()
    {
      // The arrows are square, so each takes the bar's thickness from the length.
      if (Horizontal) Width = 200 + 2 * Height; else Height = 200 + 2 * Width;
      Apply(100, 10, 0);
      return this;
    }

    public int Arrow => Horizontal ? Height : Width;
    /// <summary>
    /// A cross coordinate of 2 is inside the bar's thickness.
    /// </summary>
    Point At(int along) => Horizontal ? new(along, 2) : new(2, along);
    public void Down(int along) => Press(At(along));
    public void Drag(int along) => MoveTo(At(along));
    public void Up() => Release();
  }

  [Fact]
  public void Apply_clamps_the_value_and_never_raises_Scrolled()
  {
    using var bar = new Bar().Sized();
    // 500 clamps to 100 − 10 = 90.
    bar.Apply(100, 10, 500);
    Assert.Equal(90, bar.Value);
    // With a page of 0 the maximum is 99 and −3 clamps to 0.
    bar.Apply(100, 0, -3);
    Assert.Equal(0, bar.Value);
    Assert.Equal(99, bar.MaxValue);
    Assert.Empty(bar.Scrolls);
  }

  [Fact]
  public void Arrows_step_by_SmallChange_and_the_track_by_the_page()
  {
    using var bar = new Bar().Sized();
    bar.SmallChange = 2;
    // The far end is the forward arrow: 0 + 2 = 2. Arrow + 100 is past the thumb, so a page step:
    // 12. Position 0 is the back arrow: 10.
    bar.Down(bar.Height - 1);
    bar.Up();
    bar.Down(bar.Arrow + 100);
    bar.Up();
    bar.Down(0);
    bar.Up();
    Assert.Equal([2, 12, 10], bar.Scrolls);
  }

  [Fact]
  public void A_thumb_drag_maps_the_pointer_to_the_nearest_value()
  {
    using var bar = new Bar().Sized();
    // The press lands 5 into the thumb, which sits at Arrow to Arrow + 20.
    bar.Down(bar.Arrow + 5);
    bar.Drag(bar.Arrow + 5 + 45);
    // offset 45 of a travel of 180 over 90 values: (4050 + 90) / 180 = 23.
    Assert.Equal(23, bar.Value);
    // A drag far past the end clamps to 90.
    bar.Drag(bar.Height * 2);
    Assert.Equal(90, bar.Value);
    bar.Up();
    Assert.Equal([23, 90], bar.Scrolls);
  }

  [Fact]
  public void The_wheel_carries_fractions_of_a_notch()
  {
    using var bar = new Bar().Sized();
    bar.Apply(100, 10, 50);
    // 120 units move 3 values, so 40 units move one. A delta of 20 is kept as a remainder, the
    // second 20 scrolls back one, and −120 moves forward 3.
    bar.Wheel(20);
    Assert.Equal(50, bar.Value);
    bar.Wheel(20);
    Assert.Equal(49, bar.Value);
    bar.Wheel(-120);
    Assert.Equal(52, bar.Value);
  }

  [Fact]
  public void Right_to_left_a_horizontal_bar_is_read_from_the_right()
  {
    using var bar = new Bar(Orientation.Horizontal).Sized();
    Assert.Equal(ScrollBarPart.BackArrow, bar.Hit(new(1, 2)));
    bar.RightToLeft = RightToLeft.Yes;
    // Right to left, the horizontal bar's left end becomes the forward arrow and its right end the
    // back arrow.
    Assert.Equal(ScrollBarPart.ForwardArrow, bar.Hit(new(1, 2)));
    Assert.Equal(ScrollBarPart.BackArrow, bar.Hit(new(bar.Width - 2, 2)));
    Assert.Equal(ScrollBarPart.Thumb, bar.Hit(new(bar.Width - bar.Arrow - 5, 2)));
  }
}
