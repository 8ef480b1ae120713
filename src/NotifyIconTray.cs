namespace PlatformHeads;

/// <summary>
/// The Windows-forms <see cref="ITray{TIcon}"/>: a notification icon whose context
/// menu is rebuilt from the current model each time it opens.
/// </summary>
/// <remarks>
/// <para>
/// Icons are resources: the options resolve a state to the icon shown, and the icon
/// is only swapped when the state changes.
/// </para>
/// <para>
/// Balloons are the notification surface. A balloon click reports the key of the
/// newest notification shown, drained by <see cref="Poll"/> together with menu and
/// icon clicks.
/// </para>
/// </remarks>
public sealed class NotifyIconTray<TIcon> : ITray<TIcon>, IDisposable where TIcon : struct, Enum
{
    /// <summary>
    /// The maximum tooltip a notification area will hold; longer tooltips are cut to it.
    /// </summary>
#if NET
    public const int TooltipLimit = 127;
#else
    // .NET Framework's and Mono's NotifyIcon.Text refuse 64 characters or more.
    public const int TooltipLimit = 63;
#endif

    private readonly NotifyIconOptions<TIcon> options;
    private readonly NotifyIcon icon;
    private readonly ContextMenuStrip menu = new();
    private TrayModel<TIcon>? model;
    private TIcon? shown;

    /// <summary>The last named item clicked, drained by <see cref="Poll"/>.</summary>
    private string? clicked;

    /// <summary>Whether the icon itself was clicked, drained by <see cref="Poll"/>.</summary>
    private bool iconClicked;

    /// <summary>
    /// The key of the newest notification the host showed. A balloon click carries no
    /// data of its own, so this is what the balloon hook reports.
    /// </summary>
    /// <remarks>
    /// A balloon can be superseded by the next one before its timer lapses; the host
    /// names a notification by key, so the newest one is the answer to "which balloon
    /// did that click open".
    /// </remarks>
    private string? announced;

    /// <summary>
    /// The key of the balloon clicked since the last <see cref="Poll"/>, drained with it.
    /// </summary>
    private string? clickedNotification;

    /// <summary>
    /// Private so construction goes through Open, which turns a failure here into an error string
    /// instead of an exception.
    /// </summary>
    private NotifyIconTray(NotifyIconOptions<TIcon> options)
    {
        this.options = options;
        // The palette is applied before the first open so the menu never draws once in the default
        // colours.
        options.Theme?.Invoke(menu);
        // The menu is emptied and refilled by Build each time it opens, so Apply only has to store
        // the model.
        MenuOnOpening.Rebuild(menu, Build);

        // The icon is made visible last among its settings, once its text and menu are already in
        // place.
        icon = new NotifyIcon
        {
            Text = Fit(options.Title),
            ContextMenuStrip = menu,
            Visible = true,
        };

        // Left click only: MouseClick is the way to keep the right button, which
        // opens the context menu on its own, out of the handler.
        icon.MouseClick += (_, args) =>
        {
            // Only the left button counts; the right button opens the context menu through the
            // NotifyIcon itself.
            if (args.Button != MouseButtons.Left)
            {
                return;
            }

            iconClicked = true;
            if (options.LeftClickOpensMenu)
            {
                // The left click opens the same menu the right button does, at the pointer.
                ShowContextMenu(icon);
            }
        };

        // A double click is recorded as the same intent as a click, so its second
        // half is not lost.
        icon.DoubleClick += (_, _) => iconClicked = true;

        // A balloon click carries no data of its own (NotifyIcon.BalloonTipClicked
        // raises an EventArgs with nothing), so the key captured at show time is
        // recorded here and drained through Poll.
        icon.BalloonTipClicked += (_, _) => clickedNotification = announced ?? "";
    }

    /// <summary>
    /// Opens the icon, reporting a failure through <paramref name="error"/> instead
    /// of throwing.
    /// </summary>
    public static NotifyIconTray<TIcon>? Open(NotifyIconOptions<TIcon> options, out string? error)
    {
        // Cleared up front so a successful open always reports a null error.
        error = null;

        try
        {
            return new NotifyIconTray<TIcon>(options);
        }
        catch (Exception refused)
        {
            // Only the message is kept; the caller gets null and no exception.
            error = refused.Message;
            return null;
        }
    }
    public void Apply(TrayModel<TIcon> next)
    {
        model = next;
        // Equals on the nullable boxes both sides, so the first Apply always differs from the
        // unset shown value and loads an icon.
        if (!Equals(shown, next.Icon))
        {
            shown = next.Icon;
            // The resolver runs only when the state changes, so it is not asked for an icon on
            // every Apply.
            icon.Icon = options.Icon(next.Icon);
        }

        // Comparing the fitted text avoids resetting the tooltip when a longer tooltip differs
        // only past the limit.
        var fitted = Fit(next.Tooltip);
        if (icon.Text != fitted)
        {
            icon.Text = fitted;
        }
    }

    /// <summary>
    /// Example: a 200-character tooltip keeps characters 0 to 126, which is 127 in all (0 to 62 here).
    /// </summary>
    private static string Fit(string tooltip)
        => tooltip.Length <= TooltipLimit ? tooltip : tooltip[..TooltipLimit];

    /// <inheritdoc />
    public void Notify(TrayNotification notification)
    {
        // A null key becomes the empty string, so a later balloon click still reports a click
        // rather than nothing.
        announced = notification.Key ?? "";

        // The core holds title and message apart, and the balloon takes them as two fields.
        icon.ShowBalloonTip(5000, notification.Title, notification.Message, BalloonIcon(notification.Kind));
    }

    /// <summary>The balloon glyph each kind reads as, kept apart so the mapping is testable.</summary>
    public static ToolTipIcon BalloonIcon(TrayNotificationKind kind) => kind switch
    {
        TrayNotificationKind.Info => ToolTipIcon.Info,
        TrayNotificationKind.Completed => ToolTipIcon.Info,
        TrayNotificationKind.Warning => ToolTipIcon.Warning,
        _ => ToolTipIcon.Error,
    };

    /// <inheritdoc />
    public nint Handle => WindowOf(icon);

    /// <summary>
    /// The native window a <see cref="NotifyIcon"/> owns.
    /// </summary>
    /// <remarks>
    /// <c>NotifyIcon</c> keeps its window in the private <c>window</c> field rather
    /// than behind any public member. It is an instance field and the icon exists for
    /// the whole session, so the handle is stable from the <paramref name="target"/>'s
    /// construction.
    /// </remarks>
    public static nint WindowOf(NotifyIcon target)
    {
        // Private field lookup by name; the null-forgiving operators mean a missing field or
        // window throws here, not later.
        var field = typeof(NotifyIcon).GetField("window", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;
        var window = (IWin32Window)field.GetValue(target)!;
        return window.Handle;
    }

    /// <summary>
    /// Fills the emptied menu from the current model when it opens, so the menu never
    /// shows a stale model.
    /// </summary>
    private void Build(ToolStripItemCollection items)
    {
        // The theme runs again on every open, so a palette change shows the next time the menu
        // opens.
        options.Theme?.Invoke(menu);
        // With no model applied yet, the menu opens empty.
        if (model is null)
        {
            return;
        }

        foreach (var item in model.Items)
        {
            items.Add(TrayMenuItems.Create(item, options, id => clicked = id));
        }
    }

    /// <inheritdoc />
    public TrayInput Poll()
    {
        // Each event is reported once: the values are read together, then all three are reset.
        var input = new TrayInput(clicked, iconClicked, clickedNotification);
        clicked = null;
        iconClicked = false;
        clickedNotification = null;
        return input;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Hidden before disposal so the icon does not linger in the notification area.
        icon.Visible = false;
        icon.Dispose();
        menu.Dispose();
    }

    /// <summary>
    /// Shows the icon's context menu at the pointer, as a right click on the icon does.
    /// </summary>
    private static void ShowContextMenu(NotifyIcon icon) => icon.ContextMenuStrip?.Show(Cursor.Position);
}
