/*
 * Builds the outline view for any object that has no more specific factory. The header is the
 * object's UI label. The body is built lazily from reflection on marked members. Public members
 * marked UIProperty become rows in a three-column grid: name, a thin black rule, then the value's
 * string. UIContent properties are embedded as nested outline content. UIContentList properties
 * become list views: a ZSimpleListView for value-type elements, or a stack of bordered outline
 * views for class elements. Reflection runs only when the lazy content is first forced, not when
 * the header is created.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZViewer.ui;

namespace ZViewer {
	[ZViewer.ui.UIFactory(res=typeof(ZOutlineContentFactory), arg=typeof(object))]
	public class ZDefaultOutlineContentFactory : ZOutlineContentFactory<object> {
		public override ZOutlineContent createContent(object arg) {
			var result = new ZOutlineContent();
			result.header = new TextBlock {Text=arg.getUILabel()};
			result.content = Lazy.lazy<UIElement>(()=>{
				var innerPanel = new StackPanel();
				var contentType = arg.GetType();
				
				var grid = new Grid();
				// Column 0 sizes to the longest name, column 1 is a fixed 1-pixel strip for the
				// black separator canvas, and column 2 (star-sized by default) takes the remaining
				// width for values.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width=GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width=new GridLength(1.0) });
				grid.ColumnDefinitions.Add(new ColumnDefinition());
				innerPanel.Children.Add(grid);	

				foreach (var prop in getPropertyPairs(arg, contentType)) {
					addGridProperty(grid, prop.Key, prop.Value);
				}
				
				foreach (var content in getContentProperties(arg)) {
					// Nested content is forced right away, so its UI is built together with this
					// panel and placed inline rather than behind another lazy step.
					innerPanel.Children.Add(ZOutlineViewMethods.createOutlineContent(factory, content).content.forced);
				}
				
				foreach (var kvp in getListPropertyPairs(arg)) {
					innerPanel.Children.Add(createListView(kvp.Key, kvp.Value));
				}
				
				return innerPanel;
			});
			return result;
		}
		
		private IEnumerable<KeyValuePair<string, object>> getPropertyPairs(object content, Type contentType) {
			// Property and field values are read through reflection at build time. An exception
			// thrown by a getter propagates out of the lazy content builder.
			foreach (var prop in contentType.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy)) {
				var attrs = Attribute.GetCustomAttributes(prop, typeof(ui.UIPropertyAttribute), true);
				if (attrs.Length == 0) {
					continue;
				}
				yield return new KeyValuePair<string, object>(prop.Name, prop.GetValue(content, null));
			}
			
			// Public instance fields are included too, so plain-field types can also show rows.
			// Properties come before fields in the grid.
			foreach (var prop in contentType.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)) {
				var attrs = prop.GetCustomAttributes(typeof(ui.UIPropertyAttribute), true);
				if (attrs.Length == 0) {
					continue;
				}
				yield return new KeyValuePair<string, object>(prop.Name, prop.GetValue(content));
			}
		}
		
		private IEnumerable<object> getContentProperties(object content) {
			// loop over content properties
			foreach (var pair in getPropertyValuesWithAttribute<ui.UIContentAttribute>(content)) {
				yield return pair.Value;
			}
		}
		
		private IEnumerable<KeyValuePair<string, IZList>> getListPropertyPairs(object content) {
			// loop over list properties
			return getPropertyValuesWithAttribute<ui.UIContentListAttribute, IZList>(content);
		}
		
		private IEnumerable<KeyValuePair<string, T>> getPropertyValuesWithAttribute<A, T>(object obj) {
			foreach (var prop in getPropertiesWithAttribute<A>(obj.GetType())) {
				// The value is cast to T. For the IZList case, a non-null value of another type
				// throws InvalidCastException, and null passes through as null.
				yield return new KeyValuePair<string, T>(prop.Name, (T)prop.GetValue(obj, null));
			}
		}
		
		private IEnumerable<KeyValuePair<string, object>> getPropertyValuesWithAttribute<A>(object obj) {
			return getPropertyValuesWithAttribute<A, object>(obj);
		}
		
		private IEnumerable<System.Reflection.PropertyInfo> getPropertiesWithAttribute<A>(Type type) {
			var attrType = typeof(A);
			foreach(var prop in type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy)) {
				var attrs = Attribute.GetCustomAttributes(prop, attrType, true);
				if (attrs.Length == 0) {
					continue;
				}
				yield return prop;
			}
		}
		
		private void addGridProperty(Grid grid, string propertyName, object propertyValue) {
			var nameNode = new TextBlock {Text=propertyName};
			nameNode.TextAlignment = TextAlignment.Right;
			nameNode.Margin = new Thickness(5);
			
			// A null value is shown as the text "null" rather than throwing.
			var valueString = propertyValue != null ? propertyValue.ToString() : "null";
			var valueNode = new TextBlock {Text=valueString};
			valueNode.Margin = new Thickness(5);
			
			// The row index is taken before the row is added, so the first property goes to row 0
			// and each later one to the next row.
			var rowIndex = grid.RowDefinitions.Count;
			grid.RowDefinitions.Add(new RowDefinition());
			
			grid.Children.Add(nameNode);
			nameNode.SetValue(Grid.RowProperty, rowIndex);
			nameNode.SetValue(Grid.ColumnProperty, 0);

			var border = new Canvas {
				Background=new SolidColorBrush(Colors.Black)
			};
			grid.Children.Add(border);
			border.SetValue(Grid.RowProperty, rowIndex);
			border.SetValue(Grid.ColumnProperty, 1);
			
			grid.Children.Add(valueNode);
			valueNode.SetValue(Grid.RowProperty, rowIndex);
			valueNode.SetValue(Grid.ColumnProperty, 2);
		}
		
		private UIElement createListView(string key, IZList values) {
			var valueType = values.elementType;
			
			// Value-type elements such as ZActor structs get a single table-style view that knows
			// the element type. Reference elements each get their own full outline view.
			if (valueType.IsValueType) {
				return createStructTypeListView(valueType, values);
			}
			
			return createClassTypeListView(values);
		}
		
		private ListView createStructTypeListView(Type structType, IZList listOfContent) {
			return new ZSimpleListView(_factory, listOfContent, structType);
		}
		
		private UIElement createClassTypeListView(IZList values) {
			var panel = new StackPanel();
			
			foreach (var value in values) {
				panel.Children.Add(ZOutlineContentFactory.addBorder(ZOutlineViewMethods.createOutlineView(factory, value)));
			}
			
			return panel;
		}
	}
}
