/*
 * Reads a skeletal animation header and draws a joint hierarchy posed at a given, possibly
 * fractional, frame. parse stores the frame count, constant-track count and frame-data cursor,
 * then has the project parse a Tracks object, which reads one 16-bit offset per track and builds
 * either a constant or a keyframe track relative to that cursor. Tracks 0 to 2 translate the root,
 * and joint n owns the three rotation tracks starting at n*3+3. draw walks the joints recursively
 * on the OpenGL matrix stack, and the track getters blend the two frames around the requested one.
 */
using System.Collections.Generic;
using Tao.OpenGl;

namespace ZViewer
{
	public class ZAnimation : IZContent<int>, IZAnimated, IZHasName
	{
		private string _name;
		public string name { get { return _name; } set { _name = value; } }
		public override string ToString() { return name; }

		private Tracks _tracks;
		private int _jointCount;
		private int _frameCount;
		private uint _constantTrackCount;
		private ZCursor _frameDataCursor;
		
		protected string createLabel() { return "animation"; }
		
		/// <summary>
		/// Returns null when the file has no hierarchy span; otherwise returns the joints of the
		/// first span of that type the file reports.
		/// </summary>
		public static ZActorJoints findJoints(ZFile file)
		{
			var hierarchy = file.findSpanOfType<ZActorHierarchy>();
			if(hierarchy == null)
				return null;
			return hierarchy.joints;
		}

		public void parse(ZReadContext reader, int jointCount)
		{
			_jointCount = jointCount;
			_frameCount = reader.readUInt16();
			reader.expectBytes(0, 2);
			_frameDataCursor = reader.readIndirectCursor();
			ZCursor trackArrayCursor = reader.readIndirectCursor();
			_constantTrackCount = reader.readUInt16();
			reader.expectBytes(0, 2);
			
			// Must come after the header fields are set, because Tracks.parse reads jointCount,
			// frameCount, constantTrackCount and frameDataCursor back from this object.
			_tracks = reader.project.getContent<Tracks, ZAnimation>(trackArrayCursor, this);
		}
		
		public void animate(float deltaTime)
		{
		}

		public void draw(ZDrawContext context, ZActorHierarchy hierarchy, float frame)
		{
			var joints = hierarchy.joints.joints;
			// Track indices are derived from _jointCount, so a hierarchy whose joint count differs
			// from the parsed one is not drawn at all.
			if(joints.Count != _jointCount)
				return;
			
			if(_jointCount == 0)
				return;

			Gl.glPushMatrix();
			Gl.glTranslatef(getTrackTrans(0, frame), getTrackTrans(1, frame), getTrackTrans(2, frame));
			// The root is joint 0, so its rotation tracks start at 3, the same value child*3+3
			// gives for index 0.
			drawJoint(context, joints, frame, joints[0], 3);
			Gl.glPopMatrix();
		}
		
		/// <summary>
		/// Draws a black bone line from the parent origin to the joint offset, then moves to the
		/// joint and applies its Z, Y and X rotations. firstChildren are drawn inside this joint's
		/// matrix and inherit its transform; secondChildren are drawn after the pop, in the
		/// parent's frame.
		/// </summary>
		private void drawJoint(ZDrawContext context, IList<ZActorJoint> joints, float frame, ZActorJoint joint, int track)
		{
			Gl.glColor4f(0, 0, 0, 1);
			Gl.glBegin(Gl.GL_LINES);
			Gl.glVertex3f(0, 0, 0);
			Gl.glVertex3f(joint.x, joint.y, joint.z);
			Gl.glEnd();
			
			Gl.glPushMatrix();
			Gl.glTranslatef(joint.x, joint.y, joint.z);
			Gl.glRotatef(getTrackRot(track + 2, frame), 0, 0, 1);
			Gl.glRotatef(getTrackRot(track + 1, frame), 0, 1, 0);
			Gl.glRotatef(getTrackRot(track + 0, frame), 1, 0, 0);
			foreach(var displayList in joint.displayLists)
			{
				displayList.draw(context);
			}
			
			foreach(int child in joint.firstChildren)
			{
				drawJoint(context, joints, frame, joints[child], child * 3 + 3);
			}
			Gl.glPopMatrix();
			
			foreach(int child in joint.secondChildren)
			{
				drawJoint(context, joints, frame, joints[child], child * 3 + 3);
			}
		}

		/// <summary>
		/// Splits frame into a whole frame and a fraction, wraps the whole frame into
		/// 0.._frameCount, and picks the next frame. With 10 frames, 12.25 gives index0 2, index1 3
		/// and alpha 0.25. With 9.5, index1 becomes 10; the keyframe indexer takes it modulo 10 and
		/// reads frame 0.
		/// </summary>
		private void getFrameInfo(float frame, out int index0, out int index1, out float alpha)
		{
			int intFrame = (int)frame;
			alpha = frame - intFrame;

			while(intFrame < 0)
				intFrame += _frameCount;
			while(intFrame > _frameCount)
				intFrame -= _frameCount;
			
			index0 = intFrame;
			intFrame++;
			if(intFrame > _frameCount)
				intFrame -= _frameCount;

			index1 = intFrame;
		}
		
		public float getTrackRot(int trackIndex, float frame)
		{
			int frame0, frame1;
			float alpha;
			getFrameInfo(frame, out frame0, out frame1, out alpha);
			var track = _tracks.tracks[trackIndex];
			int pnt0 = track[frame0];
			int pnt1 = track[frame1];

			// Raw values are signed 16-bit with 0x8000 standing for 180 degrees. For example,
			// 0x4000 gives 90.
			float val0 = pnt0 * 180.0f / 0x8000;
			float val1 = pnt1 * 180.0f / 0x8000;
			// Keeps val1 within 180 degrees of val0 so the blend takes the short way round. With
			// val0 170 and val1 -170, val1 becomes 190, and alpha 0.5 gives 180.
			if(val1 > val0 + 180)
				val1 -= 360;
			if(val1 < val0 - 180)
				val1 += 360;
			
			return val0 * (1-alpha) + val1 * (alpha);
		}
		
		public float getTrackTrans(int trackIndex, float frame)
		{
			int frame0, frame1;
			float alpha;
			getFrameInfo(frame, out frame0, out frame1, out alpha);
			var track = _tracks.tracks[trackIndex];
			int pnt0 = track[frame0];
			int pnt1 = track[frame1];

			// Translation values are blended linearly as raw integers, with no scaling.
			float val0 = pnt0;
			float val1 = pnt1;
			
			return val0 * (1-alpha) + val1 * (alpha);
		}
		
		/// <summary>
		/// Holds one track per translation or rotation channel, jointCount*3+3 in all, in the index
		/// order that draw and drawJoint use.
		/// </summary>
		public class Tracks : IZContent<ZAnimation>
		{
			private List<ZAnimationTrack> _tracks = new List<ZAnimationTrack>();
			public IList<ZAnimationTrack> tracks { get { return _tracks; } }
		
			public void parse(ZReadContext reader, ZAnimation animation)
			{
				int frameCount = animation.frameCount;
				int trackCount = animation.jointCount * 3 + 3;
				int constantTrackCount = animation.constantTrackCount;

				var trackDataCursor = animation.frameDataCursor;
				for(int i = 0; i < trackCount; i++)
				{
					int trackOffset = reader.readUInt16();
					// Offsets count 16-bit units from the frame-data cursor, hence the doubling.
					var trackCursor = trackDataCursor.offsetTo(trackOffset * 2);
					// Offsets below the constant-track count refer to single values. Any other
					// offset starts frameCount keyframe values, and those are cached per cursor
					// and frame count.
					if(trackOffset < constantTrackCount)
					{
						_tracks.Add(trackCursor.project.getContent<ZConstantAnimationTrack>(trackCursor));
					}
					else
					{
						_tracks.Add(trackCursor.project.getContent<ZKeyframeAnimationTrack, int>(trackCursor, frameCount));
					}
				}
			}
		}
		
		int jointCount { get { return _jointCount; } }
		int frameCount { get { return _frameCount; } }
		public int firstFrame { get { return 0; } }
		/// <summary>
		/// With 0 frames this gives -1.
		/// </summary>
		public int lastFrame { get { return frameCount - 1; } }
		int constantTrackCount { get { return (int)_constantTrackCount; } }
		ZCursor frameDataCursor { get { return _frameDataCursor; } }
	}

	public abstract class ZAnimationTrack
	{
		public abstract int this[int index] { get; }
	}

	public class ZConstantAnimationTrack : ZAnimationTrack, IZContent
	{
		int _value;
		protected string createLabel() { return string.Format("track {0}", _value); }
		public void parse(ZReadContext reader)
		{
			_value = reader.readSInt16();
		}
		/// <summary>
		/// Every frame index yields the same stored value.
		/// </summary>
		public override int this[int index] { get { return _value; } }
	}
	
	public class ZKeyframeAnimationTrack : ZAnimationTrack, IZContent<int>
	{
		private int _frameCount;
		private int[] _frames;
		protected string createLabel() { string rs = "track"; foreach(int i in _frames) rs += string.Format(" {0}", i); return rs; }
		public void parse(ZReadContext reader, int frameCount)
		{
			_frameCount = frameCount;
			_frames = new int[_frameCount];
			for(int i = 0; i < _frameCount; i++)
				_frames[i] = reader.readSInt16();
		}
		
		/// <summary>
		/// The modulo lets an index equal to or beyond the frame count wrap back to the start.
		/// </summary>
		public override int this[int index] { get { return _frames[index % _frameCount]; } }
	}
}
