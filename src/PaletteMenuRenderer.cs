using System.Drawing;

namespace PlatformHeads;

/// <summary>
/// The Windows-forms menu renderer: a
/// <see cref="ToolStripProfessionalRenderer"/> over a <see cref="MenuPalette"/> so
/// the tray menu — and, through <see cref="TrayMenuItems"/>, every submenu — follows the
/// application's colour scheme instead of the host's system light or dark.
/// </summary>
/// <remarks>
/// The professional renderer draws backgrounds from its colour table, so overriding
/// the table themes the chrome, and a text override dims disabled items.
/// </remarks>
public sealed class PaletteMenuRenderer : ToolStripProfessionalRenderer
{
    /// <summary>
    /// The renderer's colours all come from this one palette.
    /// </summary>
    private MenuPalette palette;

    public PaletteMenuRenderer(MenuPalette palette) : base(new PaletteColorTable(palette))
    {
        this.palette = palette;
    }

    /// <summary>The scheme the menu is currently drawn in.</summary>
    public MenuPalette Palette => palette;

    /// <inheritdoc />
    protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
    {
        // A disabled item still draws, dimmed rather than skipped, so the dimming is
        // a colour choice. Every enabled item takes the text colour, whatever the base
        // renderer would pick.
        e.TextColor = e.Item.Enabled ? palette.Text : palette.Dim;
        // The base draws the text, and it uses the colour set just above.
        base.OnRenderItemText(e);
    }

    /// <inheritdoc />
    protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
    {
        // The submenu chevron is drawn in the scheme's text colour instead of the
        // renderer's fixed one, so it matches the labels.
        e.ArrowColor = palette.Text;
        // The base draws the arrow, and it uses the colour set just above.
        base.OnRenderArrow(e);
    }
}

/// <summary>
/// The color table that draws the menu from one <see cref="MenuPalette"/>.
/// </summary>
/// <remarks>
/// Every surface the professional renderer fills from the table lives here — the
/// drop-down background, borders, selected and pressed states, the gutter behind
/// icons and the separators.
/// </remarks>
internal sealed class PaletteColorTable : ProfessionalColorTable
{
    /// <summary>
    /// All the overrides read this one palette, so every surface changes together.
    /// </summary>
    private MenuPalette palette;

    public PaletteColorTable(MenuPalette palette)
    {
        this.palette = palette;
    }

    /// <inheritdoc />
    public override Color ToolStripDropDownBackground => palette.Background;

    /// <inheritdoc />
    public override Color MenuBorder => palette.Border;

    /// <inheritdoc />
    public override Color MenuItemBorder => palette.ItemBorder;

    /// <inheritdoc />
    public override Color MenuItemSelected => palette.Selected;

    /// <summary>
    /// Begin and end are the same colour, so the selection is drawn flat instead of as a gradient.
    /// </summary>
    public override Color MenuItemSelectedGradientBegin => palette.Selected;

    /// <inheritdoc />
    public override Color MenuItemSelectedGradientEnd => palette.Selected;

    /// <inheritdoc />
    public override Color MenuItemPressedGradientBegin => palette.Pressed;

    /// <inheritdoc />
    public override Color MenuItemPressedGradientMiddle => palette.Pressed;

    /// <inheritdoc />
    public override Color MenuItemPressedGradientEnd => palette.Pressed;

    /// <summary>
    /// The image margin is filled with the background so it does not show as a separate strip.
    /// </summary>
    public override Color ImageMarginGradientBegin => palette.Background;

    /// <inheritdoc />
    public override Color ImageMarginGradientMiddle => palette.Background;

    /// <inheritdoc />
    public override Color ImageMarginGradientEnd => palette.Background;

    /// <summary>
    /// Mono fills the image margin from the tool strip gradient instead, so that takes the background too.
    /// </summary>
    public override Color ToolStripGradientBegin => palette.Background;

    /// <inheritdoc />
    public override Color ToolStripGradientEnd => palette.Background;

    /// <summary>
    /// Both separator lines share one colour, giving a single-tone line.
    /// </summary>
    public override Color SeparatorDark => palette.Separator;

    /// <inheritdoc />
    public override Color SeparatorLight => palette.Separator;
}
