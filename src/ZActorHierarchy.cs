/*
 * Loads and draws an actor's joint skeleton. ZActorHierarchy reads a pointer and a joint count,
 * then gets a ZActorJoints from the project at that address, passing the count as the parse
 * argument. ZActorJoints reads that many joints, each through a pointer. Drawing starts at joint 0
 * and walks the tree through each joint's two signed child ids. Each joint's translation stays on
 * the OpenGL matrix stack while its children are drawn, so child offsets are relative to their
 * parent.
 */
using System.Collections;
using System.Collections.Generic;
using Tao.Platform.Windows;
using Tao.OpenGl;

namespace ZViewer {
	public class ZActorHierarchy : IZContent, IZDrawable, IZHasName {
		public string name { get { return _name; } set { _name = value; } } string _name;
		
		public override string ToString() {
			return name;
		}
		
		protected string createLabel() {
			return "actor.hierarcy";
		}
		
		public void parse(ZReadContext reader) {
			// The record is a joint-list pointer and a one-byte count, followed by bytes checked
			// with expectBytes. The list itself is loaded only through getContent below.
			var addr = reader.readIndirectCursor();
			var jointCount = reader.readByte();
			reader.expectBytes(0, 3);
			
			_joints = reader.project.getContent<ZActorJoints, int>(addr, jointCount);
		}
		
		[ZViewer.ui.UIContent] public ZActorJoints joints { get { return _joints; } } ZActorJoints _joints;
		
		public void draw(ZDrawContext context) {
			_joints.draw(context);
		}
	}
	
	public class ZActorJoints : IZContent<int>, IZDrawable {
		public int jointCount { get { return _jointCount; } }
		public List<ZActorJoint> joints { get { return _joints; } }
		
		protected string createLabel() {
			return string.Format("actor.joints {0}", _jointCount);
		}
		
		/// <summary>
		/// Each iteration reads one pointer and parses the joint it points to. The pointers are
		/// consecutive, so the list holds jointCount entries in file order, and child ids index
		/// into it.
		/// </summary>
		public void parse(ZReadContext reader, int jointCount) {
			_jointCount = jointCount;
			for (int i = 0; i < _jointCount; i++) {
				_joints.Add(reader.readIndirect<ZActorJoint>());
			}
		}
		
		public void draw(ZDrawContext context) {
			// An empty list has no root, so nothing is drawn.
			if (_joints.Count == 0) return;
			
			var rootJoint = _joints[0];
			rootJoint.draw(context, _joints);
		}
		
		private int _jointCount;
		private List<ZActorJoint> _joints = new List<ZActorJoint>();
	}

	public class ZActorJoint : IZContent {
		public int x { get { return _x; } }
		public int y { get { return _y; } }
		public int z { get { return _z; } }
		short _x;
		short _y;
		short _z;
		
		/// <summary>
		/// An id below zero means there is no child, so each of these sequences yields zero or one
		/// id.
		/// </summary>
		public IEnumerable<int> firstChildren {
			get {
				if (_id0 >= 0) {
					yield return _id0;
				}
			}
		}
		
		public IEnumerable<int> secondChildren {
			get {
				if (_id1 >= 0) {
					yield return _id1;
				}
			}
		}
		
		public IEnumerable<int> childJointIds {
			get {
				if (_id0 >= 0) {
					yield return _id0;
				}
				if (_id1 >= 0) {
					yield return _id1;
				}
			}
		}
		
		sbyte _id0;
		sbyte _id1;
		
		public IEnumerable<ZDisplayList> displayLists {
			get {
				if (_displayList != null) {
					yield return _displayList;
				}
			}
		}
		
		private ZDisplayList _displayList;
		
		protected string createLabel() {
			return string.Format("joint pos:{0} {1} {2} ids:{3} {4}", _x, _y, _z, _id0, _id1);
		}
		
		public void parse(ZReadContext reader) {
			_x = reader.readSInt16();
			_y = reader.readSInt16();
			_z = reader.readSInt16();
			// The raw byte is reinterpreted as signed: 0xFF becomes -1, which means no child. Only
			// 0..127 can name a joint.
			_id0 = (sbyte)reader.readByte();
			_id1 = (sbyte)reader.readByte();
			_displayList = reader.readIndirectOptional<ZDisplayList>();
		}
		
		/// <summary>
		/// The push/pop pair scopes this joint's translation to its own display list and both child
		/// subtrees. Both children are drawn inside this joint's frame, so each is positioned
		/// relative to it. Example: a joint at (0,10,0) with a child at (0,5,0) draws the child at
		/// (0,15,0).
		/// </summary>
		public void draw(ZDrawContext context, List<ZActorJoint> joints) {
			Gl.glPushMatrix();
			
			Gl.glTranslatef(_x, _y, _z);
			
			if (_displayList != null) {
				_displayList.draw(context);
			}
			
			if (_id0 >= 0) {
				joints[_id0].draw(context, joints);
			}
			
			if (_id1 >= 0) {
				joints[_id1].draw(context, joints);
			}
			
			Gl.glPopMatrix();
		}
	}
}
