/*
 * Picks display text for any object or type: an object implementing ICustomLabel supplies its own,
 * otherwise the type's UILabelAttribute text is used, and a type without one falls back to its
 * bare Name. Attributes on base types are not searched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Tao.Platform.Windows;
using Tao.OpenGl;

namespace ZViewer.ui {
	public class UILabelAttribute : Attribute {
		public UILabelAttribute(string label) {
			_label = label;
		}
		
		public string label { get { return _label; } }
		
		string _label;
	}
	
	public static class UILabel {
		public static string getUILabel(this object arg) {
			if (arg is ICustomLabel) {
				return (arg as ICustomLabel).getLabel();
			}
			else {
				return getLabelForType(arg.GetType());
			}
		}
		
		public static string getLabelForType<T>() {
			return getLabelForType(typeof(T));
		}
		
		public static string getLabelForType(Type type) {
			var attrs = type.GetCustomAttributes(typeof(UILabelAttribute), false);
			if (attrs.Length == 1) {
				return (attrs[0] as UILabelAttribute).label;
			}
			else {
				return type.Name;
			}
		}
	}
}
