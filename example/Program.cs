/*
 * Runs a demo window with two palette-painted scroll bars and a value label, plus a tray icon and
 * menu, all driven by a frame loop in Main. Each pass of the loop waits for a frame, rebuilds the
 * tray model from the current values, polls tray input, and then handles close requests, settled
 * placements and menu clicks. The local `dark` flag is shared through closures: the bars' palette
 * function reads it, and so does the tray menu's Theme callback when it runs. Window placement is
 * read from a one-line file at start and written when a move settles, on quit and at session end.
 */
namespace PlatformHeads.Example;

enum TrayState { Idle }

/// The window: two palette bars and a label that shows their values.
sealed class ExampleForm : HeadForm
{
  public readonly PaletteScrollBar Across, Down;
  readonly Label values = new() { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

  /// <summary>
  /// Both bars get the palette function itself rather than one palette, so a change to Main's flag
  /// reaches them through the function.
  /// </summary>
  public ExampleForm(Func<ScrollBarPalette> palette, WindowPlacement? placement)
    : base("PlatformHeads example", new Size(480, 320), placement)
  {
    Down = new PaletteScrollBar(palette) { Dock = DockStyle.Right };
    Across = new PaletteScrollBar(palette, Orientation.Horizontal) { Dock = DockStyle.Bottom };
    // A range of 100 with a page of 10 allows values 0 to 90. Apply raises no Scrolled event, so
    // the label's first text is set by hand at the end.
    Down.Apply(100, 10, 0);
    Across.Apply(100, 10, 0);
    Down.Scrolled += _ => Report();
    Across.Scrolled += _ => Report();
    // Windows Forms docks controls in reverse collection order. Across therefore takes the whole
    // bottom edge first, Down takes the right side of what is left, and the Fill label gets the
    // remainder.
    Controls.AddRange([values, Down, Across]);
    values.Text = Values;
  }

  /// <summary>
  /// The label, the console, the tray tooltip, the clipboard and the notification all use this one
  /// string.
  /// </summary>
  public string Values => $"vertical {Down.Value}, horizontal {Across.Value}";

  /// <summary>
  /// Runs on every Scrolled event from either bar.
  /// </summary>
  void Report()
  {
    values.Text = Values;
    Program.Print($"scrolled: {Values}");
  }

  // A wheel that reaches the window (under Mono every wheel does, placed in the child's coordinates)
  // scrolls the bar under the pointer, else the vertical one.
  protected override void OnMouseWheel(MouseEventArgs e)
  {
    // The base call comes first so MouseWheel subscribers still run. The hit test uses the screen
    // pointer converted to client coordinates, because e.Location may be in a child's coordinates.
    base.OnMouseWheel(e);
    (Across.Bounds.Contains(PointToClient(MousePosition)) ? Across : Down).Wheel(e.Delta);
  }

  /// <summary>
  /// Exposes the protected take to Main. The tests show a take returns true once per request.
  /// </summary>
  public bool CloseRequested() => TakeCloseRequest();
  public WindowPlacement? Settled() => TakeSettled();
}

static class Program
{
  /// One line beside the program: "X Y Width Height Maximized".
  static readonly string placementFile = Path.Combine(AppContext.BaseDirectory, "placement.txt");

  /// <summary>
  /// Flushing makes each line appear at once even when stdout is redirected.
  /// </summary>
  public static void Print(string line)
  {
    Console.WriteLine(line);
    Console.Out.Flush();
  }

  /// <summary>
  /// Returns null when there is no file, so the form opens without a saved placement. Text with
  /// fewer than five fields or with unparsable fields throws here, before the window exists.
  /// </summary>
  static WindowPlacement? Load()
  {
    if (!File.Exists(placementFile)) return null;
    var parts = File.ReadAllText(placementFile).Split(' ');
    return new WindowPlacement(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]), bool.Parse(parts[4]));
  }

  static void Save(WindowPlacement? placement)
  {
    // A null placement writes nothing and prints nothing.
    if (placement is not { } p) return;
    // Writes the fields in Load's order. bool is written as True or False, which bool.Parse reads
    // back.
    File.WriteAllText(placementFile, $"{p.X} {p.Y} {p.Width} {p.Height} {p.Maximized}");
    Print($"saved placement: {p.X} {p.Y} {p.Width} {p.Height} {p.Maximized}");
  }

  /// The tray icon, drawn here so the example needs no icon file.
  static Icon DrawIcon()
  {
    using var bitmap = new Bitmap(16, 16);
    using (var graphics = Graphics.FromImage(bitmap))
    {
      graphics.FillEllipse(Brushes.SteelBlue, 1, 1, 14, 14);
      graphics.FillRectangle(Brushes.White, 7, 4, 2, 8);
    }
    // GetHicon makes an icon handle from the bitmap, so the bitmap can be disposed when the method
    // returns.
    return Icon.FromHandle(bitmap.GetHicon());
  }

  [STAThread]
  static void Main()
  {
    // Runs before any window is created. The tests show only the process's first call reports
    // true.
    FormsApp.Configure(HighDpiMode.PerMonitorV2, SystemColorMode.System);
    var dark = false;
    var lightBars = new ScrollBarPalette(Color.Gainsboro, Color.DarkGray, Color.DimGray);
    var darkBars = new ScrollBarPalette(Color.FromArgb(32, 32, 32), Color.Gray, Color.Silver);
    var lightMenu = new MenuPalette(Color.White, Color.Gray, Color.SteelBlue, Color.LightSteelBlue, Color.SteelBlue,
      Color.Silver, Color.Black, Color.Gray);
    var darkMenu = new MenuPalette(Color.FromArgb(43, 43, 43), Color.Black, Color.SteelBlue, Color.FromArgb(70, 70, 70),
      Color.SteelBlue, Color.DimGray, Color.White, Color.Gray);

    // Load runs once, before the form exists, so a saved placement is applied when the form is
    // built.
    using var form = new ExampleForm(() => dark ? darkBars : lightBars, Load());
    using var icon = DrawIcon();
    // Open returns null and sets the error when there is no tray, which is why every later tray
    // use is null-conditional. Every state maps to the same drawn icon.
    using var tray = NotifyIconTray<TrayState>.Open(new NotifyIconOptions<TrayState>("PlatformHeads example", _ => icon,
      Theme: strip => strip.Renderer = new PaletteMenuRenderer(dark ? darkMenu : lightMenu)), out var error);
    if (tray is null) Print($"no tray icon: {error}");
    // A session end bypasses the loop's quit case, so the callback saves the current placement
    // itself.
    using var sessionEnd = new SessionEndWindow(() => { Print("session ends"); Save(form.Placement); });

    form.Show();
    // The tests show CloseForReal disposes the form, so the quit case ends this loop.
    while (!form.IsDisposed)
    {
      // Per the tests, the wait paces the loop to about one frame and pumps queued messages;
      // pending work skips the wait.
      form.WaitForFrame(Pacing.Frame, null);
      // The model is rebuilt every frame, so the tooltip follows the values and the Theme checks
      // follow `dark`.
      tray?.Apply(new(TrayState.Idle, "PlatformHeads example: " + form.Values,
      [
        new("show", "Show window"),
        new("copy", "Copy values"),
        new("theme", "Theme", Children: [new("light", "Light", Checked: !dark), new("dark", "Dark", Checked: dark)]),
        new("notify", "Notify"),
        new("", "", Separator: true),
        new("quit", "Quit"),
      ]));
      var input = tray?.Poll();
      if (input?.IconClicked == true) { Print("icon clicked"); form.Raise(); }
      if (input?.ClickedNotification is { } key) Print($"balloon clicked: {key}");
      // The tests show a close is refused and recorded, so closing only hides the window and the
      // process lives on in the tray.
      if (form.CloseRequested()) { Print("close requested: hidden to the tray"); form.Hide(); }
      // A placement is handed over once per settled move, so each move writes the file once.
      if (form.Settled() is { } settled) Save(settled);
      if (input?.Clicked is not { } id) continue;
      Print($"menu: {id}");
      switch (id)
      {
        case "show": form.Raise(); break;
        case "copy": Print(FormsClipboard.Set(form.Values, out var failure) ? $"copied: {form.Values}" : $"not copied: {failure!.Message}"); break;
        // Invalidate(true) also repaints the child bars, so they fetch the palette for the new
        // theme.
        case "light" or "dark": dark = id == "dark"; form.Invalidate(true); break;
        // A menu id comes only from a non-null tray's poll, so tray is set here.
        case "notify": tray!.Notify(new TrayNotification("values", "PlatformHeads example", form.Values, TrayNotificationKind.Info)); break;
        case "quit": Save(form.Placement); form.CloseForReal(); break;
      }
    }
    // The tests show this stops the ModalFrame timer that a move loop may have started.
    form.LoopReturned();
    Print("quit");
  }
}
