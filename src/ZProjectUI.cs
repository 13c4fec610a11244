/*
 * On construction, asks the user to pick a file, parses it as a module of a new project, and
 * exposes four named groups, each bound to the project's live list of one type. Double-clicking a
 * row opens a view for its item, at most once per item, and Ctrl+N creates and opens a new
 * composite actor. Cancelling the file dialog throws, so no instance exists without a loaded file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using ZViewer.ui;

namespace ZViewer
{
	public class ZProjectUI
	{
		/// <summary>
		/// A non-generic base so groups of different item types can share one collection.
		/// </summary>
		public class ItemGroup {}
		public class ItemGroup<T> : ItemGroup
		{
			private string _name;
			private string _filterString;
			public string name { get { return _name; } }
			public string filterString
			{
				get { return _filterString; }
				// Replaces the filter on the collection's default view. Null items are hidden,
				// items without a name interface and items with a null name are shown, and others
				// are kept when their name contains the filter text, ignoring case. For example,
				// "Sc" keeps "scene_1", and an empty filter keeps every named item.
				set
				{
					_filterString = value;
					var vs = CollectionViewSource.GetDefaultView(_items);
					vs.Filter = delegate(object obj)
					{
						if(obj == null)
							return false;
						if(!(obj is IZHasName))
							return true;
						return ((IZHasName)obj).name == null || ((IZHasName)obj).name.ToLower().Contains(_filterString.ToLower());
					};
				}
			}

			private IEnumerable<T> _items;
			public IEnumerable<T> items { get { return _items; } }
			public Type itemType { get { return typeof(T); } }
			
			public ItemGroup(ZProject project, string name)
			{
				_name = name;
				// The project returns its live collection, so objects created later, such as new
				// actors, appear in the group.
				_items = project.getAll<T>();
				// Setting an empty filter installs the filter delegate from the start.
				filterString = "";
			}
		}
		
		private UIFactory _factory;
		private ZProject _project;
		private UICommand _openItemCommand;
		private UICommand _newActorCommand;
		
		public ZProjectUI()
		{
			_factory = new UIFactory();
			_project = new ZProject();
			_openItemCommand = new UICommand<object>(openListViewItem);
			_openItemCommand.command.InputGestures.Add(new MouseGesture(MouseAction.LeftDoubleClick));
			_newActorCommand = new UICommand<object>(newActor);
			_newActorCommand.command.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control));

			var dialog = new System.Windows.Forms.OpenFileDialog();
			if(dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				throw new Exception("bad");
			string filepath = dialog.FileName;
			
			var filebuffer = new ZPhysicalBuffer(filepath);
			var module = new ZModule(_project);
			module.parse(filebuffer);
			
			_itemGroups.Add(new ItemGroup<ZFile>(_project, "Files"));
			_itemGroups.Add(new ItemGroup<ZScene>(_project, "Scenes"));
			_itemGroups.Add(new ItemGroup<ZCompositeActor>(_project, "Actors"));
			_itemGroups.Add(new ItemGroup<ZCodeFile>(_project, "Code"));
		}
		
		private ObservableCollection<ItemGroup> _itemGroups = new ObservableCollection<ItemGroup>();
		private Dictionary<object, object> _openItems = new Dictionary<object, object>();
		
		public void openListViewItem(object listViewItem)
		{
			// The command parameter is expected to be a ListViewItem; anything else leaves a null
			// reference here.
			object item = (listViewItem as ListViewItem).Content;
			// An item that already has a view gets no second one.
			if(_openItems.ContainsKey(item))
				return;

			var value = ZContentViewHelpers.createViewUI(_factory, _project, item);
			_openItems[item] = value;
		}
		
		public void newActor(object sender)
		{
			var actor = _project.create<ZCompositeActor>();
			// This view is not recorded in _openItems, so opening the same actor later from the
			// list creates another view.
			ZContentViewHelpers.createViewUI(_factory, _project, actor);
		}
		
		public ZProject project { get { return _project; } }
		public IEnumerable<ItemGroup> groups { get { return _itemGroups; } }
		public UICommand openItemCommand { get { return _openItemCommand; } }
		public UICommand newActorCommand { get { return _newActorCommand; } }
	}
}
