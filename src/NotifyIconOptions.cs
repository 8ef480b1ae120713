namespace PlatformHeads;

/// What makes a tray icon *this* tray icon: its title, the icon for each state, and optional hooks
/// for menu glyphs by name, strip theming and item styling.
public sealed record NotifyIconOptions<TIcon>(
  string Title,
  Func<TIcon, Icon> Icon,
  Func<string, Image?>? Glyph = null,
  Action<ToolStrip>? Theme = null,
  Action<ToolStripMenuItem, TrayMenuItem>? Style = null,
  bool LeftClickOpensMenu = false
) where TIcon : struct, Enum;
