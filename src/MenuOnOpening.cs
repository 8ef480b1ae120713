namespace PlatformHeads;

/// Built on *opening*, so nothing follows the mouse while the menu is open.
///
/// Building on every `MouseMove` shifted the items underneath the cursor, so the item being hovered
/// kept changing; `ToolStrip.Opening` is the one moment a rebuild cannot do that.
public static class MenuOnOpening
{
  /// Rebuilds `menu`'s contents on every open.
  ///
  /// The items the menu holds when this is called are kept. Anything added after them is taken out
  /// when the menu closes or opens, and disposed on the next open before `build` adds it afresh.
  public static void Rebuild(ContextMenuStrip menu, Action<ToolStripItemCollection> build)
  {
    var items = menu.Items;
    // Snapshot of the items at call time; only items not in it are ever removed.
    var kept = new HashSet<ToolStripItem>(items.Cast<ToolStripItem>());
    var removed = new List<ToolStripItem>();
    void sweep()
    {
      foreach (var item in items.Cast<ToolStripItem>().Where(item => !kept.Contains(item)).ToList())
      {
        // Removed items are disposed only on the next open, not here, since a closing menu may
        // still be using them.
        items.Remove(item);   // removing does not dispose it
        removed.Add(item);
      }
    }
    // Closed covers Escape, clicking away and choosing an item, so built items never outlive one
    // showing.
    menu.Closed += (_, _) => sweep();   // every way out, not just a left click

    menu.Opening += (_, arguments) =>
    {
      // Sweeping again on open covers items added while the menu was closed, and is harmless after
      // a Closed sweep.
      sweep();
      foreach (var item in removed) item.Dispose();
      removed.Clear();
      build(items);
      // A menu with no items is an empty box wearing a border, so it is not opened at all.
      arguments.Cancel = items.Count == 0;
    };
  }
}
