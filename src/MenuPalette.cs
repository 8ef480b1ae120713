namespace PlatformHeads;

/// A tray menu's colours.
public sealed record MenuPalette(Color Background, Color Border, Color ItemBorder, Color Selected, Color Pressed,
  Color Separator, Color Text, Color Dim);
