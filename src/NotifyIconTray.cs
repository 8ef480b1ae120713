using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PlatformHeads;

/// A notification area icon, shown through a WinForms NotifyIcon.
public sealed class NotifyIconTray<TIcon> : ITray<TIcon>, IDisposable where TIcon : struct, Enum
{
    // NOTIFYICONDATA.szTip holds 128 characters including the terminating null.
    public const int TooltipLimit = 127;
    readonly NotifyIconOptions<TIcon> options;
    readonly NotifyIcon icon;
    readonly ContextMenuStrip menu = new();
    TrayModel<TIcon>? model;
    TIcon? shown;
    string? clicked;
    bool iconClicked;
    string? announced;
    string? clickedNotification;

    /// <summary>Show the context menu of an icon, which WinForms keeps to right clicks.</summary>
    [UnsafeAccessor(UnsafeAccessorKind.Method, Name = "ShowContextMenu")]
    static extern void ShowContextMenu(NotifyIcon icon);

    NotifyIconTray(NotifyIconOptions<TIcon> options)
    {
        this.options = options;
        options.Theme?.Invoke(menu);
        // Items are made again from the current model each time the menu opens, so no Apply has to
        // touch the menu.
        MenuOnOpening.Rebuild(menu, Build);
        // NotifyIcon.Text rejects more than 127 characters, so the title is cut to fit first.
        icon = new NotifyIcon { Text = Fit(options.Title), ContextMenuStrip = menu, Visible = true };
        icon.MouseClick += (_, arguments) =>
        {
            if (arguments.Button != MouseButtons.Left) return;
            iconClicked = true;
            // The private method is reached through UnsafeAccessor, because WinForms opens the
            // menu only on a right click.
            if (options.LeftClickOpensMenu) ShowContextMenu(icon);
        };
        icon.DoubleClick += (_, _) => iconClicked = true;
        // A click on a balloon reports the key of the latest Notify, since each new balloon
        // overwrites it. A click before any Notify reports "".
        icon.BalloonTipClicked += (_, _) => clickedNotification = announced ?? "";
    }

    /// <summary>
    /// Any failure while constructing becomes the message in error and a null tray.
    /// </summary>
    public static NotifyIconTray<TIcon>? Open(NotifyIconOptions<TIcon> options, out string? error)
    {
        error = null;
        try { return new NotifyIconTray<TIcon>(options); }
        catch (Exception exception) { error = exception.Message; return null; }
    }

    public void Apply(TrayModel<TIcon> next)
    {
        model = next;
        // shown starts null, so the first Apply always sets the icon. Later ones swap it only when
        // the enum value changes.
        if (!Equals(shown, next.Icon))
        {
            shown = next.Icon;
            icon.Icon = options.Icon(next.Icon);
        }
        var tooltip = Fit(next.Tooltip);
        // Compared after cutting, so a long tooltip that has not changed is not assigned again.
        if (icon.Text != tooltip) icon.Text = tooltip;
    }

    static string Fit(string tooltip) => tooltip.Length <= TooltipLimit ? tooltip : tooltip[..TooltipLimit];

    public void Notify(TrayNotification notification)
    {
        announced = notification.Key ?? "";
        icon.ShowBalloonTip(5000, notification.Title, notification.Message, BalloonIcon(notification.Kind));
    }

    public static ToolTipIcon BalloonIcon(TrayNotificationKind kind) => kind switch
    {
        TrayNotificationKind.Info => ToolTipIcon.Info,
        TrayNotificationKind.Warning => ToolTipIcon.Warning,
        _ => ToolTipIcon.Error,
    };

    public nint Handle => WindowOf(icon);

    /// <summary>The NativeWindow of a NotifyIcon, which has no public handle.</summary>
    public static nint WindowOf(NotifyIcon target) => ((NativeWindow)typeof(NotifyIcon).GetField("_window",
        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(target)!).Handle;

    void Build(ToolStripItemCollection items)
    {
        // Themed again on every opening, so a changed theme reaches the rebuilt items.
        options.Theme?.Invoke(menu);
        // Before the first Apply the menu opens empty.
        if (model is null) return;
        foreach (var item in model.Items)
            items.Add(TrayMenuItems.Create(item, options, key => clicked = key));
    }

    public TrayInput Poll()
    {
        // Each input is reported once and then cleared. Several menu clicks between two polls
        // leave only the last key.
        var input = new TrayInput(clicked, iconClicked, clickedNotification);
        clicked = null;
        iconClicked = false;
        clickedNotification = null;
        return input;
    }

    public void Dispose()
    {
        icon.Visible = false;
        icon.Dispose();
        menu.Dispose();
    }
}
