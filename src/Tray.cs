namespace PlatformHeads;

/// A notification area icon as the core drives it: it shows a model, shows notifications, and hands
/// back what the user did since the last poll.
public interface ITray<TIcon> where TIcon : struct, Enum
{
  void Apply(TrayModel<TIcon> next);
  void Notify(TrayNotification notification);
  TrayInput Poll();
  /// The native window behind the icon.
  nint Handle { get; }
}

/// What the tray shows: the icon for a state, its tooltip and its menu.
public sealed record TrayModel<TIcon>(TIcon Icon, string Tooltip, IReadOnlyList<TrayMenuItem> Items) where TIcon : struct, Enum;

/// One row of the tray menu: a separator, a leaf reported by `Id` when clicked, or a submenu.
public sealed record TrayMenuItem(string Id, string Label, bool Enabled = true, bool? Checked = null, string? IconName = null,
  bool Separator = false, IReadOnlyList<TrayMenuItem>? Children = null)
{
  public IReadOnlyList<TrayMenuItem> Children { get; init; } = Children ?? [];
  public bool HasChildren => Children.Count > 0;
}

/// A balloon: `Key` names it when it is clicked.
public sealed record TrayNotification(string? Key, string Title, string Message, TrayNotificationKind Kind);

public enum TrayNotificationKind { Info, Completed, Warning, Error }

/// What happened since the last poll: the menu item clicked, whether the icon was clicked, and the key
/// of the notification clicked.
public sealed record TrayInput(string? Clicked, bool IconClicked, string? ClickedNotification);
