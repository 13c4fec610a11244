/*
 * Holds the viewer's smaller content types and UI glue. ZUnknownData keeps raw bytes and labels
 * them as hex. ZActor and ZSceneActor parse fixed 16-byte records into properties that the default
 * outline factory shows as grid rows. Three outline factories cover files, markers and assembly
 * code. The file factory interleaves hex dumps of uncovered bytes with expanders for parsed spans.
 * ZNodeMediator links a ZNode to a WinForms TreeNode and fills in children only on first
 * expansion, keeping a "..." placeholder until then.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using System.Windows.Ink;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

using MessageBox=System.Windows.MessageBox;
using MouseEventArgs=System.Windows.Input.MouseEventArgs;
using MouseButtonEventArgs=System.Windows.Input.MouseButtonEventArgs;
using Path=System.IO.Path;
using Label=System.Windows.Controls.Label;
using TabControl=System.Windows.Controls.TabControl;
using TabItem=System.Windows.Controls.TabItem;
using TreeNode=System.Windows.Forms.TreeNode;

namespace ZViewer {
	/// <summary>
	/// The byte count is fixed at construction, and parse reads exactly that many bytes.
	/// </summary>
	public class ZUnknownData : ZNode, IZContent {
		private int _count;
		private byte[] _data;
		
		protected ZUnknownData(int count) {
			_count = count;
		}
		
		protected override string createLabel() {
			// Each byte becomes two lowercase hex digits followed by a space, e.g. 0x0A, 0xFF
			// gives "0a ff ".
			var writer = new StringWriter();
			foreach (var b in _data) {
				writer.Write("{0:x2} ", b);
			}
			return writer.ToString();
		}
		
		public void parse(ZReadContext reader) {
			_data = reader.readBytes(_count);
		}
	}
	
	[ZViewer.ui.UILabel("actor")]
	public struct ZActor : IZContent {
		[ZViewer.ui.UIProperty] public ushort id { get { return _id; } } ushort _id;
		[ZViewer.ui.UIProperty] public short posX { get { return _posX; } } short _posX;
		[ZViewer.ui.UIProperty] public short posY { get { return _posY; } } short _posY;
		[ZViewer.ui.UIProperty] public short posZ { get { return _posZ; } } short _posZ;
		[ZViewer.ui.UIProperty] public short rotX { get { return _rotX; } } short _rotX;
		[ZViewer.ui.UIProperty] public short rotY { get { return _rotY; } } short _rotY;
		[ZViewer.ui.UIProperty] public short rotZ { get { return _rotZ; } } short _rotZ;
		[ZViewer.ui.UIProperty] public ushort options { get { return _options; } } ushort _options;
		
		/// <summary>
		/// Eight 16-bit fields, read in declaration order, making 16 bytes in total.
		/// </summary>
		public void parse(ZReadContext reader) {
			_id = reader.readUInt16();
			_posX = reader.readSInt16();
			_posY = reader.readSInt16();
			_posZ = reader.readSInt16();
			_rotX = reader.readSInt16();
			_rotY = reader.readSInt16();
			_rotZ = reader.readSInt16();
			_options = reader.readUInt16();
		}
	}
	
	[ZViewer.ui.UILabel("scene actor")]
	public struct ZSceneActor : IZContent {
		[ZViewer.ui.UIProperty] public ushort id { get { return _id; } } ushort _id;
		[ZViewer.ui.UIProperty] public short posX { get { return _posX; } } short _posX;
		[ZViewer.ui.UIProperty] public short posY { get { return _posY; } } short _posY;
		[ZViewer.ui.UIProperty] public short posZ { get { return _posZ; } } short _posZ;
		[ZViewer.ui.UIProperty] public ushort aaa { get { return _aaa; } } ushort _aaa;
		[ZViewer.ui.UIProperty] public ushort bbb { get { return _bbb; } } ushort _bbb;
		[ZViewer.ui.UIProperty] public ushort ccc { get { return _ccc; } } ushort _ccc;
		[ZViewer.ui.UIProperty] public ushort options { get { return _options; } } ushort _options;
		
		/// <summary>
		/// The read order differs from the property order: aaa and bbb come before id, and ccc sits
		/// between the position and options.
		/// </summary>
		public void parse(ZReadContext reader) {
			_aaa = reader.readUInt16();
			_bbb = reader.readUInt16();
			_id = reader.readUInt16();
			_posX = reader.readSInt16();
			_posY = reader.readSInt16();
			_posZ = reader.readSInt16();
			_ccc = reader.readUInt16();
			_options = reader.readUInt16();
		}
	}
	
	[ZViewer.ui.UIFactory(res=typeof(ZOutlineContentFactory), arg=typeof(ZFile))]
	public class ZFileOutlineContentFactory : ZOutlineContentFactory<ZFile> {
		
		public override ZOutlineContent createContent(ZFile file) {
			var result = new ZOutlineContent();
			result.header = new TextBlock {Text="File"};
			result.content = Lazy.lazy<UIElement>(()=>{
				
				var panel = new StackPanel();
				
				// lastIndex tracks the end of the previous span. The bytes from it to the next
				// span's start are dumped as hex. Example: size 0x40 with one span 0x10-0x20 gives
				// a dump of 0x00-0x10, the span, then a dump of 0x20-0x40.
				int lastIndex = 0;
				int lastEnd = file.size;
				var startsOrdered = file.spans.ToArray();
				// The loop assumes spans come in file order after sorting. If a span starts before
				// lastIndex, createRange gets start >= end and no dump is added.
				Array.Sort(startsOrdered);
				foreach (var other in startsOrdered) {
					var thisStart = other.start;
					var thisEnd = other.end;
					
					var range = createRange(file, lastIndex, thisStart);
					if (range != null) {
						panel.Children.Add(range);
					}
					panel.Children.Add(createSpan(other));
					
					lastIndex = thisEnd;
				}
				
				var lastRange = createRange(file, lastIndex, lastEnd);
				if (lastRange != null) {
					panel.Children.Add(lastRange);
				}

				return panel;
			});
			
			return result;
		}
		
		private UIElement createRange(ZFile file, int start, int end) {
			// An empty or reversed range returns null, which the callers skip.
			if (start >= end) {
				return null;
			}
			
			var builder = new System.IO.StringWriter();
			var reader = new ZReader(file.parsedUnit, start);
		
			builder.Write("{0:x8}:  ", start);
			var count = 0;
			var expectedCount = end-start;
			
			// The loop breaks right after the last byte, so no trailing group space or empty
			// address line is written. An extra space follows every 4 bytes, and a new line every
			// 16 bytes starts with its address. Example: start 0x100, end 0x114 gives a full line
			// at 00000100 and a 4-byte line at 00000110.
			while(true) {
				var curByte = reader.readByte();
				builder.Write("{0:x2} ", curByte);
				
				count += 1;
				if (count == expectedCount) {
					break;
				}
				
				if (count%4 == 0) {
					builder.Write(" ");
				}
				
				if (count%16 == 0) {
					builder.WriteLine("");
					builder.Write("{0:x8}:  ", start+count);
				}
			}
			
			return new TextBlock {
				Text=builder.ToString(),
				FontFamily=new System.Windows.Media.FontFamily("Lucida Console"),
			};
		}
		
		private UIElement createSpan(ZFileSpan span) {
			var content = ZOutlineViewMethods.createOutlineContent(factory, span.content);
			// A zero-length span shows only its start address, and any other span shows start-end,
			// each as 8 hex digits.
			var locationDescription = span.start == span.end ? string.Format("{0:x8}", span.start) : string.Format("{0:x8}-{1:x8}", span.start, span.end);
			// The span's own header is wrapped: the address comes first, then a 20-pixel spacer,
			// then the original header.
			content.header = new StackPanel {
				Orientation=Orientation.Horizontal,
				Children={
					new TextBlock {Text=locationDescription},
					new StackPanel {Width=20},
					content.header,
				},
			};
			
			return ZOutlineContentFactory.addBorder(ZOutlineViewMethods.createOutlineExpander(factory, content));
		}
	}
	
	[ZViewer.ui.UIFactory(res=typeof(ZOutlineContentFactory), arg=typeof(ZMarker))]
	public class ZMarkerOutlineContentFactory : ZOutlineContentFactory<ZMarker> {
		public override ZOutlineContent createContent(ZMarker marker) {
			var result = new ZOutlineContent();
			result.header = new TextBlock {Text=marker.comment};
			// A marker gets only its comment as the header, with no content to expand.
			result.content = null;
			
			return result;
		}
	}
	
	[ZViewer.ui.UIFactory(res=typeof(ZOutlineContentFactory), arg=typeof(ZAssembly))]
	public class ZAssemblyOutlineContentFactory : ZOutlineContentFactory<ZAssembly> {
		public override ZOutlineContent createContent(ZAssembly code) {
			var result = new ZOutlineContent();
			result.header = new TextBlock {Text="code"};
			result.content = Lazy.lazy<UIElement>(()=>{
				var panel = new StackPanel();
				panel.Orientation = Orientation.Vertical;
				
				// One text line per instruction, using the instruction's own ToString.
				foreach(var ins in code.instructions) {
					panel.Children.Add(new TextBlock {Text=ins.ToString()});
				}
				
				return panel;
			});
			
			return result;
		}
	}

	public class ZNodeMediator : IZTreeNodeMediator {
		public ZNodeMediator(ZNode node, TreeNode treeNode) {
			_node = node;
			_treeNode = treeNode;
			// The Tag lets tree event handlers find this mediator from the TreeNode.
			_treeNode.Tag = this;
			_node.onChildrenChanged += handleChildrenChanged;
			// The placeholder child makes the tree show an expander without building the real
			// children yet.
			if (_node.hasChildren) {
				_treeNode.Nodes.Add("...");
			}
		}
		
		public ZNode node { get { return _node; } }
		
		/// <summary>
		/// Only the first expansion builds children. Later expansions return early, and updates
		/// after that come through the onChildrenChanged event.
		/// </summary>
		public void handleNodeExpanded() {
			if (_resolved) {
				return;
			}
			_resolved = true;
			handleChildrenChanged(_node);
		}
		
		/// <summary>
		/// The node argument is unused. The tree is always rebuilt from the ZNode this mediator
		/// holds. Clearing first means a rebuild replaces the old entries instead of adding to
		/// them. Before first expansion, the placeholder is restored only if the node still has
		/// children.
		/// </summary>
		public void handleChildrenChanged(ZNode ignored) {
			_treeNode.Nodes.Clear();
			
			if (_resolved) {
				foreach (var child in _node.children) {
					_treeNode.Nodes.Add(child.createView());
				}
			}
			else if (_node.hasChildren) {
				_treeNode.Nodes.Add("...");
			}
		}
		
		/// <summary>
		/// Nothing is done on collapse, so built children stay until the ZNode reports a change.
		/// </summary>
		public void handleNodeCollapsed() {
		}
		
		private bool _resolved;
		private ZNode _node;
		private TreeNode _treeNode;
	}
}
