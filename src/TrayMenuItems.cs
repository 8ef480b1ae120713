using System.Drawing;

namespace PlatformHeads;

/// <summary>
/// Builds the native strip row for each <see cref="TrayMenuItem"/> — the bridge
/// from the renderer-independent item shape to the menu strip.
/// </summary>
public static class TrayMenuItems
{
    /// <summary>Builds one strip row from the item shape, recursing into submenus.</summary>
    public static ToolStripItem Create<TIcon>(TrayMenuItem item, NotifyIconOptions<TIcon> options, Action<string> clicked) where TIcon : struct, Enum
    {
        // A separator carries no label, state or handler.
        if (item.Separator)
        {
            return new ToolStripSeparator();
        }

        // The Id is kept in Tag so code outside this method can tell which item a row came from.
        var menuItem = new ToolStripMenuItem(item.Label)
        {
            Enabled = item.Enabled,
            Image = item.IconName is null
                ? null
                : options.Glyph?.Invoke(item.IconName),
            Checked = item.Checked ?? false,
            Tag = item.Id,
        };

        if (item.HasChildren)
        {
            // Each submenu drop-down is themed on its own, because it does not take the parent
            // menu's renderer.
            options.Theme?.Invoke(menuItem.DropDown);
            foreach (var child in item.Children)
            {
                // Recursion builds nested submenus to any depth with the same options and
                // callback.
                menuItem.DropDownItems.Add(Create(child, options, clicked));
            }
        }
        else
        {
            // Only leaf items report clicks; clicking a parent item only opens its submenu.
            menuItem.Click += (_, _) => clicked(item.Id);
        }

        // Style runs last, so it can override any property set above.
        options.Style?.Invoke(menuItem, item);
        return menuItem;
    }
}
