/*
 * A WPF list that shows a collection of a given type in a grid. It has one auto-sized column per
 * public property marked with UIPropertyAttribute, bound by property name. The user can drag the
 * selection out as a List<object>. When allowEdits is set and the source is an IList, it accepts
 * dropped items of the item type. Drag tracking runs through preview mouse handlers. A press on an
 * item records the position and the items to drag. A move with the button held starts the drag
 * once the pointer is more than 10 units away. Release cancels. The context menu is rebuilt from
 * the selected item each time it opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Controls;

namespace ZViewer
{
    using System.Collections;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using ZViewer.ui;
    using Point = System.Windows.Point;
    using DragEventArgs = System.Windows.DragEventArgs;

    public class ZSimpleListView : ListView
    {
        /// <summary>
        /// True only between a left press on an item and either its release or the start of a drag.
        /// </summary>
        bool _possibleDrag;
        Point _mouseDownPos;
        /// <summary>
        /// A snapshot taken at the press, because the list's normal click handling can change
        /// SelectedItems before the pointer moves.
        /// </summary>
        List<object> _mouseDownSelection;

        UIFactory _factory;
        IEnumerable _items;
        Type _itemType;
        /// <summary>
        /// Null when the source is not an IList; drops are then ignored.
        /// </summary>
        IList _mutableItems;
        bool _allowEdits;

        public static ZSimpleListView create<T>(UIFactory factory, IEnumerable<T> items)
        {
            return new ZSimpleListView(factory, items, typeof(T));
        }

        public ZSimpleListView(UIFactory factory, IEnumerable items, Type itemType)
        {
            _factory = factory;
            _items = items;
            _itemType = itemType;

            _mutableItems = _items as IList;

            var view = new GridView();
            View = view;

            foreach (var propInfo in _itemType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy))
            {
                var atts = Attribute.GetCustomAttributes(propInfo, typeof(UIPropertyAttribute), true);
                if (atts.Length == 0)
                    continue;
                
                var col = new GridViewColumn();
                col.Header = propInfo.Name;
                // The binding path is the property name, resolved on each item.
                col.DisplayMemberBinding = new Binding(propInfo.Name);
                col.Width = Double.NaN; // Auto-size column width.
                view.Columns.Add(col);
            }

            this.ItemsSource = items;

            this.ContextMenuOpening += this.handleContextMenuOpen;

            SelectionMode = System.Windows.Controls.SelectionMode.Extended;

            AllowDrop = true;
            DragEnter += this.handleDragEnter;
            Drop += this.handleDrop;

            PreviewMouseLeftButtonDown += this.handlePreviewLeftMouseDown;
            PreviewMouseLeftButtonUp += this.handlePreviewLeftMouseUp;
            PreviewMouseMove += this.handlePreviewMouseMove;
        }

        void handlePreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!canStartDragOperation(e))
                return;

            // Restores the selection captured at the press, which the click may have collapsed to
            // a single item.
            SelectedItems.Clear();
            foreach (object item in _mouseDownSelection)
                SelectedItems.Add(item);

            // Cleared before DoDragDrop, which blocks until the drag ends, so later moves do not
            // start a second drag.
            _possibleDrag = false;

            var allowedEffects = System.Windows.DragDropEffects.Copy | System.Windows.DragDropEffects.Move;

            // The data is the List<object> itself. A ZSimpleListView drop target sees it as an
            // IEnumerable and takes the items of its own type.
            System.Windows.DragDrop.DoDragDrop(this, _mouseDownSelection, allowedEffects);
        }

        void handlePreviewLeftMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _possibleDrag = false;

            // A press on a scrollbar must not start a drag.
            if (isInScrollBar(e))
                return;

            int index = getItemIndexUnderMouse(e);
            if (index < 0)
                return;

            _possibleDrag = true;
            _mouseDownPos = e.GetPosition(this);

            // getItemIndexUnderMouse only returns indexes whose containers exist, so item is not
            // null here.
            var item = this.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
            // Pressing on a selected item drags the whole selection; pressing elsewhere drags only
            // that item.
            if (item.IsSelected)
            {
                _mouseDownSelection = new List<object>();
                foreach (object subItem in this.SelectedItems)
                    _mouseDownSelection.Add(subItem);
            }
            else
            {
                _mouseDownSelection = new List<object>();
                _mouseDownSelection.Add(this.Items[index]);
            }
        }

        void handlePreviewLeftMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _possibleDrag = false;
        }

        bool canStartDragOperation(System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                return false;

            if (!_possibleDrag || _mouseDownSelection == null || _mouseDownSelection.Count == 0)
                return false;

            // Example: a press at (100,50) and a move to (108,57) give a distance of about 10.6,
            // so the drag starts. A move to (106,58) gives exactly 10, which does not start it.
            return (e.GetPosition(this) - _mouseDownPos).Length > 10;
        }

        bool isInScrollBar(MouseEventArgs e)
        {
            var originalPos = e.GetPosition(this);

            var hitResult = System.Windows.Media.VisualTreeHelper.HitTest(this, originalPos);
            if (hitResult == null)
                return false;

            var visualHit = hitResult.VisualHit;
            // Walks up the visual parents, falling back to logical parents for elements that are
            // not Visuals, until it finds a ScrollBar or reaches the root.
            while (visualHit != null)
            {
                if (visualHit is System.Windows.Controls.Primitives.ScrollBar)
                    return true;

                if (visualHit is System.Windows.Media.Visual)
                    visualHit = System.Windows.Media.VisualTreeHelper.GetParent(visualHit);
                else
                    visualHit = System.Windows.LogicalTreeHelper.GetParent(visualHit);
            }
            return false;
        }

        int getItemIndexUnderMouse(System.Windows.Input.MouseEventArgs e)
        {
            // A linear scan over the generated containers. Items without a container, such as
            // virtualized ones, are skipped.
            for (int i = 0; i < this.Items.Count; i++)
            {
                var item = this.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (item != null)
                {
                    var itemBounds = System.Windows.Media.VisualTreeHelper.GetDescendantBounds(item);
                    var mousePos = e.GetPosition(item);
                    if (itemBounds.Contains(mousePos))
                        return i;
                }
            }
            return -1;
        }
 
        void handleDrop(object sender, DragEventArgs e)
        {
            if (_mutableItems == null || !_allowEdits)
                return;

            // Tries each format in the order the data object lists them, and stops at the first
            // one that is accepted.
            foreach (var format in e.Data.GetFormats())
            {
                var value = e.Data.GetData(format);
                if (tryDropData(value))
                    break;
            }
        }

        bool tryDropData(object value)
        {
            if (_itemType.IsInstanceOfType(value))
            {
                _mutableItems.Add(value);
                return true;
            }
            else if (value is System.Collections.IEnumerable)
            {
                foreach (var subValue in (value as System.Collections.IEnumerable))
                    if (_itemType.IsInstanceOfType(subValue))
                        _mutableItems.Add(subValue);
                return true;
            }
            return false;
        }

        void handleDragEnter(object sender, DragEventArgs e)
        {
            var actions = e.AllowedEffects;
            // Only Copy is offered as a target effect, and it does not depend on the dragged
            // data's type.
            if (_allowEdits && (actions & System.Windows.DragDropEffects.Copy) != 0)
                e.Effects = System.Windows.DragDropEffects.Copy;
            else
                e.Effects = System.Windows.DragDropEffects.None;
        }

        void handleContextMenuOpen(object sender, ContextMenuEventArgs e)
        {
            // Rebuilt on every opening, so the menu always reflects the current SelectedItem.
            this.ContextMenu = UIMenuBuilderHelper.createContextMenu(_factory, this.SelectedItem);
        }

        public bool allowEdits
        {
            set { _allowEdits = value; }
            get { return _allowEdits; }
        }
    }
}
