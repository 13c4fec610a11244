/*
 * Extends ListView with grid columns generated from the item type's UIProperty properties,
 * dragging items out, and dropping items into the bound list. A left press on a row records what
 * would be dragged. Moving more than 10 units with the button held starts DoDragDrop, and
 * releasing the button cancels the pending drag. Drops are accepted only while allowEdits is true
 * and ItemsSource is an IList. The context menu is rebuilt from uiFactory each time it opens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using ZViewer.ui;
using System.Windows.Controls.Primitives;
using System.Collections;

namespace ZViewer
{
	public class ZListView : ListView
	{
		public static readonly DependencyProperty itemTypeProperty = DependencyProperty.Register("itemType", typeof(Type), typeof(ZListView), new PropertyMetadata(itemTypeChanged));
		public Type itemType { get { return GetValue(itemTypeProperty) as Type; } set { SetValue(itemTypeProperty, value); } }
		private static void itemTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((ZListView)d).itemTypeChanged(); }
		/// <summary>
		/// Rebuilds every column whenever itemType changes. Each column is headed and bound by
		/// property name, and a NaN width makes it size to its content.
		/// </summary>
		private void itemTypeChanged()
		{
			var type = itemType;
			_gridView.Columns.Clear();
			foreach(var property in type.getPropertiesWithAttribute<UIPropertyAttribute>())
			{
				_gridView.Columns.Add(new GridViewColumn{
					Header = property.Name,
					Width = double.NaN,
					DisplayMemberBinding = new Binding(property.Name),
				});
			}
		}
		
		public static readonly DependencyProperty allowEditsProperty = DependencyProperty.Register("allowEdits", typeof(bool), typeof(ZListView));
		public bool allowEdits { get { return (bool)GetValue(allowEditsProperty); } set { SetValue(allowEditsProperty, value); } }

		public static readonly DependencyProperty uiFactoryProperty = DependencyProperty.Register("uiFactory", typeof(UIFactory), typeof(ZListView));
		public UIFactory uiFactory { get { return (UIFactory)GetValue(uiFactoryProperty); } set { SetValue(uiFactoryProperty, value); } }
		
		public ZListView()
		{
			View = _gridView;
			
			this.ContextMenuOpening += new ContextMenuEventHandler(handleContextMenuOpen);
			this.SelectionMode = SelectionMode.Extended;
			this.AllowDrop = true;
			this.DragEnter += new DragEventHandler(handleDragEnter);
			this.Drop += new DragEventHandler(handleDrop);
			this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(handlePreviewLeftMouseDown);
			this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(handlePreviewLeftMouseUp);
			this.PreviewMouseMove += new MouseEventHandler(handlePreviewMouseMove);
		}
		
		private GridView _gridView = new GridView();
		
		/// <summary>
		/// Drag state shared by the press, move and release handlers. It is set on press and
		/// cleared on release or once a drag starts.
		/// </summary>
		bool _possibleDrag;
		Point _mouseDownPos;
		List<object> _mouseDownSelection;
		
		private void handlePreviewMouseMove(object sender, MouseEventArgs e)
		{
			if(!canStartDragOperation(e))
				return;
				
			// Restores the selection captured at press time, so any change the click made to the
			// selection is undone before the drag.
			SelectedItems.Clear();
			foreach(var item in _mouseDownSelection)
				SelectedItems.Add(item);
			
			// Cleared before DoDragDrop, which blocks until the drop completes, so the same press
			// cannot start a second drag.
			_possibleDrag = false;
			var allowedDragDropEffects = DragDropEffects.Copy | DragDropEffects.Move;
			DragDrop.DoDragDrop(this, _mouseDownSelection, allowedDragDropEffects);
		}

		private void handlePreviewLeftMouseDown(object sender, MouseButtonEventArgs e)
		{
			_possibleDrag = false;
			// Presses on the scroll bar must not start a drag.
			if(isInScrollBar(e))
				return;
			int itemIndex = getItemIndexUnderMouse(e);
			if(itemIndex < 0)
				return;
			
			_possibleDrag = true;
			_mouseDownPos = e.GetPosition(this);
			var listItem = ItemContainerGenerator.ContainerFromIndex(itemIndex) as ListViewItem;
			// Pressing a selected row drags the whole selection; pressing an unselected row drags
			// only that row's item.
			if(listItem.IsSelected)
			{
				_mouseDownSelection = new List<object>();
				foreach(var item in SelectedItems)
					_mouseDownSelection.Add(item);
			}
			else
			{
				_mouseDownSelection = new List<object>();
				_mouseDownSelection.Add(Items[itemIndex]);
			}
		}

		private void handlePreviewLeftMouseUp(object sender, MouseButtonEventArgs e)
		{
			_possibleDrag = false;
		}
		
		private bool canStartDragOperation(MouseEventArgs e)
		{
			if(e.LeftButton != MouseButtonState.Pressed)
				return false;
			if(!_possibleDrag)
				return false;
			if(_mouseDownSelection == null || _mouseDownSelection.Count == 0)
				return false;

			var pos = e.GetPosition(this);
			// The threshold is in device-independent units. A move of (6, 8) is exactly 10 and
			// does not start a drag, while (6, 9) does.
			return (pos - _mouseDownPos).Length > 10;
		}
		
		private bool isInScrollBar(MouseEventArgs e)
		{
			var mousePos = e.GetPosition(this);
			var result = VisualTreeHelper.HitTest(this, mousePos);
			if(result == null)
				return false;
	
			var visualHit = result.VisualHit;
			// Walks up from the hit element, using the logical parent for elements that are not
			// Visuals, and reports true if any ancestor is a ScrollBar.
			while(visualHit != null)
			{
				if(visualHit is ScrollBar)
				{
					return true;
				}
				
				if(visualHit is Visual)
					visualHit = VisualTreeHelper.GetParent(visualHit);
				else
					visualHit = LogicalTreeHelper.GetParent(visualHit);
			}
			
			return false;
		}
		
		/// <summary>
		/// Scans rows in order and returns the first whose container bounds contain the pointer, or
		/// -1. Rows with no generated container are skipped.
		/// </summary>
		private int getItemIndexUnderMouse(MouseEventArgs e)
		{
			for(int i = 0; i < Items.Count; i++)
			{
				var item = ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
				if(item == null)
					continue;
				var itemBounds = VisualTreeHelper.GetDescendantBounds(item);
				var itemPos = e.GetPosition(item);
				if(itemBounds.Contains(itemPos))
					return i;
			}
			return -1;
		}
		
		private void handleDrop(object sender, DragEventArgs e)
		{
			if(!allowEdits)
				return;
				
			// Tries each format the data offers until tryDropData accepts one.
			foreach(string format in e.Data.GetFormats())
			{
				if(tryDropData(e.Data.GetData(format)))
					break;
			}
		}

		/// <summary>
		/// A value of itemType is added as one item. Any enumerable is accepted, and only its
		/// elements of itemType are added, so an enumerable with no matching elements still ends
		/// the format search. Items dragged from another ZListView arrive as a List&lt;object&gt;
		/// and take the enumerable path.
		/// </summary>
		private bool tryDropData(object value)
		{
			var itemsSource = ItemsSource as IList;
			if(itemsSource == null)
				return false;
			
			if(itemType.IsInstanceOfType(value))
			{
				itemsSource.Add(value);
				return true;
			}
			
			if(value is IEnumerable)
			{
				foreach(var item in value as IEnumerable)
				{
					if(itemType.IsInstanceOfType(item))
						itemsSource.Add(item);
				}
				return true;
			}
			
			return false;
		}
		
		private void handleDragEnter(object sender, DragEventArgs e)
		{
			var allowedEffects = e.AllowedEffects;
			// Only Copy is ever offered, so a drop never reports Move to the source.
			if(allowEdits && (allowedEffects & DragDropEffects.Copy) != 0)
			{
				e.Effects = DragDropEffects.Copy;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
		}

		private void handleContextMenuOpen(object sender, ContextMenuEventArgs e)
		{
			if(uiFactory != null)
			{
				// The menu is built for SelectedItem, which is one item even when several are
				// selected.
				ContextMenu = UIMenuBuilderHelper.createContextMenu(uiFactory, SelectedItem);
			}
		}
	}
}
