/*
 * Tests for NotifyIconTray<State> that open a real tray through Held, push TrayModel values in
 * with Apply, and read the results back through Poll, the icon and its menu strips. Held keeps
 * every strip handed to the theme callback, reaches the private icon field by reflection, and
 * calls NotifyIcon's non-public On* methods to stand in for mouse and balloon events. The tests
 * cover icon requests and tooltip clipping, rebuilding the menu from the model on each opening,
 * leaf clicks, icon clicks, notification keys and balloon icons, and the colours a
 * PaletteMenuRenderer paints.
 */
using System.Reflection;

namespace PlatformHeads.Tests;

public class TrayTests
{
  enum State { Idle, Busy }

  /// <summary>
  /// The four top-level rows are an item with a glyph name, a separator, a disabled item, and a
  /// submenu two levels deep; the tests index them as rows 0 to 3.
  /// </summary>
  static readonly TrayModel<State> model = new(State.Idle, "Idle", [
    new("open", "Open", IconName: "door"),
    new("", "", Separator: true),
    new("quit", "Quit", Enabled: false),
    new("mode", "Mode", Children: [new("fast", "Fast", Checked: true), new("deeper", "Deeper", Children: [new("deepest", "Deepest")])]),
  ]);

  /// A tray opened as its caller opens it. The menu strip is caught through the theme, which is handed it;
  /// the icon's events are raised through NotifyIcon's own On* methods, as the framework raises them.
  sealed class Held : IDisposable
  {
    public readonly NotifyIconTray<State> Tray;
    public readonly NotifyIcon Icon;
    /// <summary>
    /// Asked records every state the icon factory is asked for, so the tests can see when Apply
    /// skips asking.
    /// </summary>
    public readonly List<State> Asked = [];
    public readonly List<ToolStrip> Themed = [];
    /// <summary>
    /// Menu takes the first themed strip to be the tray's context menu; submenu drop-downs are
    /// themed after it.
    /// </summary>
    public ContextMenuStrip Menu => (ContextMenuStrip)Themed[0];

    public Held(bool leftClickOpensMenu = false, Action<ToolStrip>? theme = null, Func<string, Image?>? glyph = null,
      Action<ToolStripMenuItem, TrayMenuItem>? style = null)
    {
      // The theme wrapper records each strip before it calls the caller's theme. The
      // null-forgiving result holds only while error stays null, which the next line checks.
      Tray = NotifyIconTray<State>.Open(new("Heads", state => { Asked.Add(state); return SystemIcons.Application; }, glyph,
        strip => { Themed.Add(strip); theme?.Invoke(strip); }, style, leftClickOpensMenu), out var error)!;
      Assert.Null(error);
      // Reads the private field named "icon" by reflection, so renaming that field breaks every
      // test.
      Icon = (NotifyIcon)typeof(NotifyIconTray<State>).GetField("icon", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(Tray)!;
    }

    /// <summary>
    /// Looks up a non-public NotifyIcon method by name and calls it with one argument, as the
    /// framework does when a message comes in.
    /// </summary>
    public void Raise(string on, EventArgs arguments)
      => typeof(NotifyIcon).GetMethod(on, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(Icon, [arguments]);

    /// <summary>
    /// One click at 0,0 with no wheel delta.
    /// </summary>
    public void Click(MouseButtons button) => Raise("OnMouseClick", new MouseEventArgs(button, 1, 0, 0, 0));

    /// Opens the menu as a right click would and hands back its rows; null when it did not open.
    public ToolStripItem[]? Open()
    {
      // Closing first makes each call a fresh opening, so the tray's opening handling runs again
      // even when the previous call left the menu up.
      Menu.Close();
      Menu.Show(Point.Empty);
      // A menu that is not visible after Show means the opening was refused, for example before
      // any Apply or when the model has no items.
      return Menu.Visible ? [.. Menu.Items.Cast<ToolStripItem>()] : null;
    }

    public void Dispose() => Tray.Dispose();
  }

  [Fact]
  public void Open_Apply_and_Dispose_drive_the_icon()
  {
    var held = new Held();
    var disposed = false;
    held.Icon.Disposed += (_, _) => disposed = true;
    // The tray owns a window handle, and that handle belongs to a Form.
    Assert.NotEqual<nint>(0, held.Tray.Handle);
    Assert.IsAssignableFrom<Form>(Control.FromHandle(held.Tray.Handle));
    // 200 characters running a to z and wrapping around, long enough to pass TooltipLimit.
    var tooltip = string.Concat(Enumerable.Range(0, 200).Select(i => (char)('a' + i % 26)));
    held.Tray.Apply(model with { Tooltip = tooltip });
    held.Tray.Apply(model);
    held.Tray.Apply(model with { Icon = State.Busy });
    // Three Applies give only two icon requests: the second Apply keeps Idle and does not ask
    // again, and the third asks for Busy.
    Assert.Equal([State.Idle, State.Busy], held.Asked);
    Assert.Equal("Idle", held.Icon.Text);
    held.Tray.Apply(model with { Tooltip = tooltip });
    // A tooltip over the limit is cut to its first TooltipLimit characters.
    Assert.Equal(tooltip.Substring(0, NotifyIconTray<State>.TooltipLimit), held.Icon.Text);
    held.Dispose();
    Assert.False(held.Icon.Visible);
    Assert.True(disposed);
    Assert.True(held.Menu.IsDisposed);
  }

  [Fact]
  public void Open_hands_back_a_failure_as_its_message()
  {
    // The theme throws while the menu is being set up, so Open gives back null with the
    // exception's message instead of throwing.
    var tray = NotifyIconTray<State>.Open(new("Heads", _ => SystemIcons.Application, Theme: _ => throw new InvalidOperationException("no strip")), out var error);
    Assert.Null(tray);
    Assert.Equal("no strip", error);
  }

  [Fact]
  public void The_menu_is_made_from_the_model_each_time_it_opens()
  {
    using Bitmap door = new(16, 16), dot = new(16, 16);
    // The glyph lookup knows only "door". The style gives dot to rows that have drop-downs, and
    // ??= keeps any image set earlier.
    using var held = new Held(glyph: name => name == "door" ? door : null, style: (row, _) => row.Image ??= row.HasDropDownItems ? dot : null);
    // Before any Apply there is no model, so the menu refuses to open.
    Assert.Null(held.Open());
    held.Tray.Apply(model);
    var rows = held.Open()!;
    Assert.Equal<string>(["Open", "", "Quit", "Mode"], rows.Select(row => row.Text));
    Assert.IsType<ToolStripSeparator>(rows[1]);
    Assert.Same(door, rows[0].Image);
    Assert.False(rows[2].Enabled);
    var mode = (ToolStripMenuItem)rows[3];
    // Style runs last: it sees the submenu filled and the glyph set.
    Assert.Same(dot, mode.Image);
    var (fast, deeper) = ((ToolStripMenuItem)mode.DropDownItems[0], (ToolStripMenuItem)mode.DropDownItems[1]);
    Assert.True(fast.Checked);
    Assert.False(deeper.Checked);
    Assert.Equal("Deepest", deeper.DropDownItems[0].Text);
    // Each submenu's drop-down is handed to the theme exactly once.
    Assert.Single(held.Themed, strip => strip == mode.DropDown);
    Assert.Single(held.Themed, strip => strip == deeper.DropDown);

    held.Tray.Apply(model with { Items = [new("again", "Again")] });
    Assert.Equal<string>(["Again"], held.Open()!.Select(row => row.Text));
    // Reopening after a new model throws away the old rows, so the rows from before are disposed.
    Assert.True(rows[0].IsDisposed);
    held.Tray.Apply(model with { Items = [] });
    Assert.Null(held.Open());
  }

  [Fact]
  public void Poll_reports_the_last_leaf_clicked_once_and_never_a_parent()
  {
    using var held = new Held();
    held.Tray.Apply(model);
    // The click on "open" is overwritten later: Poll keeps only the last leaf clicked.
    held.Open()![0].PerformClick();
    ((ToolStripMenuItem)held.Open()![3]).DropDownItems[0].PerformClick();
    // Clicking the "mode" parent adds nothing, so "fast" is still the answer.
    held.Open()![3].PerformClick();
    Assert.Equal(new TrayInput("fast", false, null), held.Tray.Poll());
    // Poll clears what it reported, so a second call comes back empty.
    Assert.Equal(new TrayInput(null, false, null), held.Tray.Poll());
  }

  [Fact]
  public void Icon_clicks_reach_Poll_and_a_left_click_can_open_the_menu()
  {
    using var held = new Held(leftClickOpensMenu: true);
    held.Tray.Apply(model);
    held.Click(MouseButtons.Right);
    // A right click does not count as an icon click.
    Assert.False(held.Tray.Poll().IconClicked);
    held.Click(MouseButtons.Left);
    Assert.True(held.Menu.Visible);
    // The left click opened the menu, built from the model's four rows.
    Assert.Equal(4, held.Menu.Items.Count);
    Assert.True(held.Tray.Poll().IconClicked);
    Assert.False(held.Tray.Poll().IconClicked);
    // A double click also sets IconClicked.
    held.Raise("OnDoubleClick", EventArgs.Empty);
    Assert.True(held.Tray.Poll().IconClicked);

    using var plain = new Held();
    plain.Tray.Apply(model);
    // Without leftClickOpensMenu a left click leaves the menu shut but is still reported.
    plain.Click(MouseButtons.Left);
    Assert.False(plain.Menu.Visible);
    Assert.True(plain.Tray.Poll().IconClicked);
  }

  [Fact]
  public void Notify_shows_a_balloon_and_its_click_reports_the_newest_key()
  {
    using var held = new Held();
    held.Tray.Apply(model);
    ToolTipIcon Balloon()
    {
      // Takes the newest open form whose type is named BalloonWindow and reads the Icon property
      // declared on that type.
      var balloon = Application.OpenForms.Cast<Form>().Last(form => form.GetType().Name == "BalloonWindow");
      return (ToolTipIcon)balloon.GetType().GetProperty("Icon", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)!.GetValue(balloon)!;
    }
    held.Raise("OnBalloonTipClicked", EventArgs.Empty);
    // A balloon click before any notification gives "", not null, so it still differs from no
    // click at all.
    Assert.Equal("", held.Tray.Poll().ClickedNotification);
    held.Tray.Notify(new("first", "Done", "All of it", TrayNotificationKind.Error));
    held.Tray.Notify(new("second", "Careful", "Some of it", TrayNotificationKind.Warning));
    // The balloon shows the newest notification, so its icon is Warning, not Error.
    Assert.Equal(ToolTipIcon.Warning, Balloon());
    held.Raise("OnBalloonTipClicked", EventArgs.Empty);
    Assert.Equal("second", held.Tray.Poll().ClickedNotification);
    Assert.Null(held.Tray.Poll().ClickedNotification);
    held.Tray.Notify(new(null, "Done", "All of it", TrayNotificationKind.Completed));
    Assert.Equal(ToolTipIcon.Info, Balloon());
    held.Raise("OnBalloonTipClicked", EventArgs.Empty);
    // A notification sent with a null key still reports "" when clicked.
    Assert.Equal("", held.Tray.Poll().ClickedNotification);
    // Completed maps to the same icon as Info, and a value outside the named kinds falls back to
    // Error.
    Assert.Equal<ToolTipIcon>([ToolTipIcon.Info, ToolTipIcon.Info, ToolTipIcon.Warning, ToolTipIcon.Error, ToolTipIcon.Error],
      new[] { TrayNotificationKind.Info, TrayNotificationKind.Completed, TrayNotificationKind.Warning, TrayNotificationKind.Error,
        (TrayNotificationKind)9 }.Select(NotifyIconTray<State>.BalloonIcon));
  }

  [Fact]
  public void A_palette_renderer_draws_the_menu_and_its_submenus_from_the_palette()
  {
    MenuPalette palette = new(Color.FromArgb(20, 30, 40), Color.FromArgb(90, 0, 90), Color.Orange, Color.Teal, Color.Navy,
      Color.FromArgb(0, 90, 0), Color.FromArgb(255, 255, 0), Color.FromArgb(255, 0, 0));
    // The theme puts the renderer on every strip it is handed, submenus included.
    using var held = new Held(theme: strip => strip.Renderer = new PaletteMenuRenderer(palette));
    held.Tray.Apply(model);
    var mode = (ToolStripMenuItem)held.Open()![3];
    using var menu = Draw(held.Menu);
    // Showing the drop-down gives it a size and laid-out rows to draw.
    mode.ShowDropDown();
    using var submenu = Draw(mode.DropDown);
    // True when any pixel in the area matches the colour exactly, compared as ARGB.
    bool Shows(Bitmap shot, Rectangle area, Color colour)
      => Enumerable.Range(area.Left, area.Width).Any(x => Enumerable.Range(area.Top, area.Height).Any(y => shot.GetPixel(x, y).ToArgb() == colour.ToArgb()));
    // Each strip: its border, its background beside a row and in the image margin, a label, and a submenu arrow.
    foreach (var (strip, shot, parent) in new[] { (held.Menu, menu, held.Menu.Items[3]), (mode.DropDown, submenu, mode.DropDownItems[1]) })
    {
      var first = strip.Items[0].Bounds;
      Assert.Equal(palette.Border.ToArgb(), shot.GetPixel(0, 0).ToArgb());
      // A point 30 pixels in from the right edge, at the middle of the first row, must show plain
      // background.
      Assert.Equal(palette.Background.ToArgb(), shot.GetPixel(strip.Width - 30, first.Top + first.Height / 2).ToArgb());
      // Two pixels in from the left lies in the image margin beside the parent row; it must still
      // be background.
      Assert.Equal(palette.Background.ToArgb(), shot.GetPixel(2, parent.Bounds.Top + parent.Height / 2).ToArgb());
      Assert.True(Shows(shot, first, palette.Text));
      // The rightmost 20 pixels of the parent row hold its arrow, drawn in the text colour.
      Assert.True(Shows(shot, Rectangle.FromLTRB(parent.Bounds.Right - 20, parent.Bounds.Top, parent.Bounds.Right, parent.Bounds.Bottom), palette.Text));
    }
    Assert.True(Shows(menu, held.Menu.Items[1].Bounds, palette.Separator));
    // The disabled Quit row is drawn in Dim and never in Text.
    Assert.True(Shows(menu, held.Menu.Items[2].Bounds, palette.Dim));
    Assert.False(Shows(menu, held.Menu.Items[2].Bounds, palette.Text));
  }

  /// <summary>
  /// The caller owns the returned bitmap and must dispose it.
  /// </summary>
  static Bitmap Draw(ToolStrip strip)
  {
    var shot = new Bitmap(strip.Width, strip.Height);
    strip.DrawToBitmap(shot, new(Point.Empty, strip.Size));
    return shot;
  }
}
