/*
 * Builds a context menu from every menu builder the UIFactory finds for a value. Typed builders
 * cast the value, and each item runs its action when clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZViewer.ui
{
//------------------------------------------------------------------------------

public abstract class UIMenuBuilder<T> : IUIMenuBuilder
{
    public abstract void createItems(ContextMenu menu, T value);

    void IUIMenuBuilder.createItems(ContextMenu menu, object value)
    {
        // Casts to T, so the value must match the builder's type.
        createItems(menu, (T)value);
    }

    protected void addItem(ContextMenu menu, string label, Action action)
    {
        MenuItem item = new MenuItem();
        item.Header = new TextBlock() { Text = label };
        item.Click += ((s, e) => action());
        menu.Items.Add(item);
    }
}

public static class UIMenuBuilderHelper
{
    public static ContextMenu createContextMenu(this UIFactory factory, object value)
    {
        ContextMenu menu = new ContextMenu();
        // Each matching builder appends its items to the same menu, in the order the factory
        // returns the builders.
        foreach (IUIMenuBuilder builder in factory.findComponentsForObject<IUIMenuBuilder>(value))
        {
            builder.createItems(menu, value);
        }
        return menu;
    }
}

//------------------------------------------------------------------------------
}
