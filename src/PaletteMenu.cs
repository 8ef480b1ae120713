using System.Drawing;
using System.Windows.Forms;

namespace PlatformHeads;

/// <summary>Menu rendering from a palette.</summary>
public sealed class PaletteMenuRenderer(MenuPalette palette) : ToolStripProfessionalRenderer(new PaletteColorTable(palette))
{
    public MenuPalette Palette { get; } = palette;

    protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
    {
        // Disabled items take the dim colour. Every enabled item takes the text colour, whatever
        // the base renderer would pick.
        e.TextColor = e.Item.Enabled ? Palette.Text : Palette.Dim;
        base.OnRenderItemText(e);
    }

    protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
    {
        // Submenu arrows take the text colour so they match the labels.
        e.ArrowColor = Palette.Text;
        base.OnRenderArrow(e);
    }
}

/// <summary>Menu colours from a palette.</summary>
internal sealed class PaletteColorTable(MenuPalette palette) : ProfessionalColorTable
{
    public override Color ToolStripDropDownBackground => palette.Background;
    public override Color MenuBorder => palette.Border;
    public override Color MenuItemBorder => palette.ItemBorder;
    public override Color MenuItemSelected => palette.Selected;
    /// <summary>
    /// Begin and end are the same colour, so the selection is drawn flat instead of as a gradient.
    /// </summary>
    public override Color MenuItemSelectedGradientBegin => palette.Selected;
    public override Color MenuItemSelectedGradientEnd => palette.Selected;
    public override Color MenuItemPressedGradientBegin => palette.Pressed;
    public override Color MenuItemPressedGradientMiddle => palette.Pressed;
    public override Color MenuItemPressedGradientEnd => palette.Pressed;
    /// <summary>
    /// The image margin is filled with the background so it does not show as a separate strip.
    /// </summary>
    public override Color ImageMarginGradientBegin => palette.Background;
    public override Color ImageMarginGradientMiddle => palette.Background;
    public override Color ImageMarginGradientEnd => palette.Background;
    /// <summary>
    /// Mono fills the image margin from the tool strip gradient instead, so that takes the background too.
    /// </summary>
    public override Color ToolStripGradientBegin => palette.Background;
    public override Color ToolStripGradientEnd => palette.Background;
    /// <summary>
    /// Both separator lines share one colour, giving a single-tone line.
    /// </summary>
    public override Color SeparatorDark => palette.Separator;
    public override Color SeparatorLight => palette.Separator;
}
