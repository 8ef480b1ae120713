/*
 * Checks the scroll bar's accessible object and its ScrollBarAutomation provider against a bar
 * shown in a real form. Held places the form and the bar so that expected bounds can be computed
 * from the bar's screen origin and the 200-long track. The first group covers the accessible Value
 * as a percentage, the children in part order, and their default actions. The provider tests cover
 * the UI Automation properties, the range-value pattern, navigation of the fragment tree, hit
 * testing from screen points, and each part's bounds and runtime id.
 */
using System.Runtime.InteropServices;

namespace PlatformHeads.Tests;

/// The bar's accessible object and its UI Automation provider, on a bar placed in a shown form. The
/// provider is made as the Windows host holds it; nothing here reaches UIAutomationCore.
public class ScrollBarAccessibilityTests
{
  /// A shown form with a bar at (10, 20) in it, its track 200 long: a thumb of 20 for a page of 10 in 100.
  sealed class Held : IDisposable
  {
    /// <summary>
    /// A manual start position keeps the form at the given Location, so screen coordinates stay
    /// predictable.
    /// </summary>
    public readonly Form Form = new() { StartPosition = FormStartPosition.Manual, Location = new(40, 50), Size = new(400, 400) };
    public readonly PaletteScrollBar Bar;
    public readonly List<int> Scrolls = [];

    public Held(Orientation orientation = Orientation.Vertical)
    {
      Bar = new(() => new ScrollBarPalette(Color.Black, Color.Gray, Color.White), orientation) { Location = new(10, 20) };
      if (Bar.Horizontal) Bar.Width = 200 + 2 * Bar.Height; else Bar.Height = 200 + 2 * Bar.Width;
      Bar.Scrolled += Scrolls.Add;
      Form.Controls.Add(Bar);
      Form.Show();
      // Apply runs after Show, so the parts have their layout when the tests read bounds.
      Bar.Apply(100, 10, 0);
    }

    public int Arrow => Bar.Horizontal ? Bar.Height : Bar.Width;
    public Point Origin => Bar.PointToScreen(Point.Empty);
    public void Dispose() => Form.Dispose();
  }

  /// <summary>
  /// The name of each child, in index order.
  /// </summary>
  static string[] Names(AccessibleObject access) =>
    [.. Enumerable.Range(0, access.GetChildCount()).Select(index => access.GetChild(index)!.Name)];

  /// <summary>
  /// Reads the Name property through the simple-provider interface that each fragment also
  /// implements.
  /// </summary>
  static object? Name(IUiaFragment? element) => ((IUiaSimple)element!).GetPropertyValue(Uia.Name);

  [Fact]
  public void The_accessible_value_reads_and_sets_a_percentage()
  {
    using var held = new Held();
    var access = held.Bar.AccessibilityObject;
    held.Bar.Apply(100, 10, 45);
    // 45 of a maximum of 90 is 50 percent.
    Assert.Equal("50", access.Value);
    held.Bar.Apply(100, 10, 0);
    // 50 percent of 90 is 45. Setting the value raises Scrolled once, as a user change would.
    access.Value = "50";
    Assert.Equal(45, held.Bar.Value);
    Assert.Equal([45], held.Scrolls);
  }

  [Fact]
  public void The_accessible_value_ignores_what_it_cannot_take_and_holds_to_0_to_100()
  {
    using var held = new Held();
    var access = held.Bar.AccessibilityObject;
    // Text that is not a number is ignored.
    access.Value = "half";
    Assert.Equal(0, held.Bar.Value);
    // 150 clamps to 100 percent (90), and −20 clamps to 0.
    access.Value = "150";
    Assert.Equal(90, held.Bar.Value);
    access.Value = "-20";
    Assert.Equal(0, held.Bar.Value);
    held.Bar.Enabled = false;
    // A disabled bar ignores the set.
    access.Value = "50";
    Assert.Equal(0, held.Bar.Value);
    held.Bar.Apply(10, 10, 0);
    // With range equal to page the maximum is 0, and the percentage reads 0.
    Assert.Equal("0", access.Value);
  }

  [Fact]
  public void The_accessible_children_are_the_parts_in_order_named_and_placed_on_screen()
  {
    using var held = new Held();
    var access = held.Bar.AccessibilityObject;
    Assert.Equal(["Line up", "Page up", "Position", "Page down", "Line down"], Names(access));
    var (origin, arrow) = (held.Origin, held.Arrow);
    // The up arrow is a square at the bar's screen origin.
    Assert.Equal(new Rectangle(origin.X, origin.Y, arrow, arrow), access.GetChild(0)!.Bounds);
    // At value 0 the track before the thumb has no length.
    Assert.Equal(Rectangle.Empty, access.GetChild(1)!.Bounds);
    Assert.Equal(new Rectangle(origin.X, origin.Y + arrow, arrow, 20), access.GetChild(2)!.Bounds);
    Assert.Equal(new Rectangle(origin.X, origin.Y + arrow + 20, arrow, 180), access.GetChild(3)!.Bounds);
    Assert.Equal(new Rectangle(origin.X, origin.Y + arrow + 200, arrow, arrow), access.GetChild(4)!.Bounds);
  }

  [Fact]
  public void A_horizontal_bar_names_its_parts_by_side_and_swaps_them_right_to_left()
  {
    using var held = new Held(Orientation.Horizontal);
    var access = held.Bar.AccessibilityObject;
    // A horizontal bar names its parts by side. Right to left, the order reverses and child 0
    // moves to the right end.
    Assert.Equal(["Column left", "Page left", "Position", "Page right", "Column right"], Names(access));
    held.Bar.RightToLeft = RightToLeft.Yes;
    Assert.Equal(["Column right", "Page right", "Position", "Page left", "Column left"], Names(access));
    var (origin, arrow) = (held.Origin, held.Arrow);
    Assert.Equal(new Rectangle(origin.X + held.Bar.Width - arrow, origin.Y, arrow, arrow), access.GetChild(0)!.Bounds);
  }

  [Fact]
  public void A_part_default_action_steps_the_bar_as_a_press_would()
  {
    using var held = new Held();
    held.Bar.SmallChange = 2;
    var access = held.Bar.AccessibilityObject;
    // Line down gives 2 and page down 12; the thumb adds nothing; line up gives 10 and page up 0.
    foreach (var index in new[] { 4, 3, 2, 0, 1 }) access.GetChild(index)!.DoDefaultAction();
    Assert.Equal([2, 12, 10, 0], held.Scrolls);
  }

  [Fact]
  public void The_automation_provider_answers_its_properties_and_the_range_value_pattern()
  {
    using var held = new Held(Orientation.Horizontal);
    // The control's Name becomes the AutomationId, while the Name property reports the
    // orientation.
    held.Bar.Name = "zoom";
    var automation = new ScrollBarAutomation(held.Bar);
    Assert.Equal(Uia.Type.ScrollBar, automation.GetPropertyValue(Uia.ControlType));
    Assert.Equal("Horizontal", automation.GetPropertyValue(Uia.Name));
    Assert.Equal("zoom", automation.GetPropertyValue(Uia.AutomationId));
    Assert.Equal(Uia.OrientationHorizontal, automation.GetPropertyValue(Uia.Orientation));
    Assert.Equal(false, automation.GetPropertyValue(Uia.IsContentElement));
    Assert.Equal(false, automation.GetPropertyValue(Uia.IsKeyboardFocusable));
    Assert.Equal(true, automation.GetPropertyValue(Uia.IsControlElement));
    Assert.Null(automation.GetPropertyValue(Uia.RangeValueValue));
    // The provider serves the range-value pattern itself and returns null for other pattern ids.
    Assert.Same(automation, automation.GetPatternProvider(Uia.RangeValuePattern));
    Assert.Null(automation.GetPatternProvider(10000));
  }

  [Fact]
  public void The_automation_range_value_reads_the_bar_and_sets_it_as_the_user()
  {
    using var held = new Held();
    held.Bar.SmallChange = 3;
    var range = (IUiaRangeValue)new ScrollBarAutomation(held.Bar).GetPatternProvider(Uia.RangeValuePattern)!;
    // Minimum 0, Maximum 90, SmallChange 3 and LargeChange as the page, 10.
    Assert.Equal((0d, 0d, 90d, 3d, 10d, false), (range.Value, range.Minimum, range.Maximum, range.SmallChange, range.LargeChange, range.IsReadOnly));
    // 44.6 rounds to 45 and raises Scrolled, as a user change would.
    range.SetValue(44.6);
    Assert.Equal(45d, range.Value);
    Assert.Equal([45], held.Scrolls);
  }

  [Fact]
  public void The_automation_range_value_refuses_values_out_of_range_and_a_disabled_bar()
  {
    using var held = new Held();
    var automation = new ScrollBarAutomation(held.Bar);
    Assert.Throws<ArgumentException>(() => automation.SetValue(double.NaN));
    Assert.Throws<ArgumentException>(() => automation.SetValue(-1));
    // 90.5 is above the maximum of 90 and is refused before any rounding.
    Assert.Throws<ArgumentException>(() => automation.SetValue(90.5));
    held.Bar.Enabled = false;
    Assert.True(automation.IsReadOnly);
    // A disabled bar is read-only and refuses with the not-enabled error code; its value and
    // Scrolled list stay unchanged.
    Assert.Equal(unchecked((int)0x80040200), Assert.Throws<COMException>(() => automation.SetValue(10)).ErrorCode);
    Assert.Equal(0, held.Bar.Value);
    Assert.Empty(held.Scrolls);
  }

  [Fact]
  public void The_automation_tree_leads_from_the_bar_through_its_parts_and_back()
  {
    using var held = new Held();
    var automation = new ScrollBarAutomation(held.Bar);
    var names = new List<object?>();
    // Walks from the first child by NextSibling until it reaches null.
    for (var part = automation.Navigate(Uia.FirstChild); part != null; part = part.Navigate(Uia.NextSibling)) names.Add(Name(part));
    Assert.Equal(["Line up", "Page up", "Position", "Page down", "Line down"], names);
    var last = automation.Navigate(Uia.LastChild)!;
    Assert.Equal("Page down", Name(last.Navigate(Uia.PreviousSibling)));
    // The first part has no previous sibling, and a part's parent is the same provider object.
    Assert.Null(automation.Navigate(Uia.FirstChild)!.Navigate(Uia.PreviousSibling));
    Assert.Same(automation, last.Navigate(Uia.Parent));
  }

  [Fact]
  public void A_screen_point_finds_the_part_under_it_or_else_the_bar()
  {
    using var held = new Held();
    var automation = new ScrollBarAutomation(held.Bar);
    var (origin, arrow) = (held.Origin, held.Arrow);
    // arrow + 5 falls in the thumb and arrow + 100 in the page below it. A point left of the bar
    // returns the bar itself.
    Assert.Equal("Position", Name(automation.ElementProviderFromPoint(origin.X + 2, origin.Y + arrow + 5)));
    Assert.Equal("Page down", Name(automation.ElementProviderFromPoint(origin.X + 2, origin.Y + arrow + 100)));
    Assert.Same(automation, automation.ElementProviderFromPoint(origin.X - 5, origin.Y + 5));
  }

  [Fact]
  public void Each_automation_part_gives_its_type_bounds_on_screen_and_runtime_id()
  {
    using var held = new Held();
    var automation = new ScrollBarAutomation(held.Bar);
    var (origin, arrow) = (held.Origin, held.Arrow);
    var thumb = automation.Part(2)!;
    Assert.Equal(Uia.Type.Thumb, thumb.GetPropertyValue(Uia.ControlType));
    Assert.Equal(Uia.Type.Button, automation.Part(0)!.GetPropertyValue(Uia.ControlType));
    var bounds = thumb.BoundingRectangle;
    // Bounds are in screen coordinates: the thumb sits one arrow below the origin and is 20 long.
    Assert.Equal(((double)origin.X, (double)origin.Y + arrow, (double)arrow, 20d), (bounds.Left, bounds.Top, bounds.Width, bounds.Height));
    bounds = automation.Part(1)!.BoundingRectangle;
    // An empty part reports an all-zero rectangle.
    Assert.Equal((0d, 0d, 0d, 0d), (bounds.Left, bounds.Top, bounds.Width, bounds.Height));
    // The runtime id is the append marker plus the part index, to be completed by the host
    // window's id.
    Assert.Equal([Uia.AppendRuntimeId, 2], thumb.GetRuntimeId());
  }
}
