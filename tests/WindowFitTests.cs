/*
 * Tests for WindowFit's placement arithmetic against two work areas side by side. Restorable keeps
 * a saved rectangle, moves and clamps it into the area it overlaps most, or returns null;
 * InitialClientSize scales a size by dpi and caps it; Centred centres a size in an area or pins it
 * to the area's corner.
 */
namespace PlatformHeads.Tests;

public class WindowFitTests
{
  /// <summary>
  /// A 1920 by 1040 area and a 1280 by 1000 area to its right, starting at x 1920.
  /// </summary>
  static readonly Rectangle[] areas = [new(0, 0, 1920, 1040), new(1920, 0, 1280, 1000)];

  [Fact]
  public void A_placement_the_desktop_still_shows_is_kept()
  {
    Assert.Equal(new Rectangle(100, 50, 800, 600), WindowFit.Restorable(new(100, 50, 800, 600, false), areas));
  }

  /// <summary>
  /// It overlaps the first area by 300 by 600 and the second by 700 by 600, so the second wins; its
  /// left moves to 1920, its top to 0, and its 1200 height is cut to that area's 1000.
  /// </summary>
  [Fact]
  public void A_placement_half_off_screen_is_moved_and_clamped_into_the_area_it_overlaps_most()
  {
    // 700 of its 1000 columns lie on the second area, but only half its rows lie on any.
    Assert.Equal(new Rectangle(1920, 0, 1000, 1000), WindowFit.Restorable(new(1620, -600, 1000, 1200, false), areas));
  }

  [Fact]
  public void A_placement_too_small_or_on_no_area_is_not_restored()
  {
    // A width of 199 is refused even though the rectangle lies wholly on the first area.
    Assert.Null(WindowFit.Restorable(new(100, 100, 199, 600, false), areas));
    // Spanning x -5000 to -4200, it touches no area.
    Assert.Null(WindowFit.Restorable(new(-5000, 100, 800, 600, false), areas));
  }

  [Fact]
  public void The_first_size_is_scaled_by_dpi_and_held_to_nine_tenths_of_the_area()
  {
    // 144 dpi is 1.5 times 96, so 800 by 600 becomes 1200 by 900, which is within 1728 by 936,
    // nine tenths of 1920 by 1040.
    Assert.Equal(new Size(1200, 900), WindowFit.InitialClientSize(new(800, 600), 144, new(1920, 1040)));
    // 2400 by 1800 is capped at 1728 by 936, each side on its own, so the aspect ratio is not
    // kept.
    Assert.Equal(new Size(1728, 936), WindowFit.InitialClientSize(new(1600, 1200), 144, new(1920, 1040)));
  }

  [Fact]
  public void A_window_larger_than_the_area_is_pinned_to_its_top_left()
  {
    // (1920 - 800) / 2 = 560 and (1040 - 600) / 2 = 220.
    Assert.Equal(new Point(560, 220), WindowFit.Centred(new(0, 0, 1920, 1040), new(800, 600)));
    // 900 and 1000 both exceed the 800 by 800 area, so the window goes to the area's top-left,
    // 10,20.
    Assert.Equal(new Point(10, 20), WindowFit.Centred(new(10, 20, 800, 800), new(900, 1000)));
  }
}
