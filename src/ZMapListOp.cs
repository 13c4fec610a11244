/*
 * Builds a list of maps from a table of ROM ranges. The constructor checks a leading byte of 4,
 * reads an entry count and padding, then parses that many Entry records through a pointer. It then
 * copies each entry's map into a list that is shown in the UI and drawn in order. Each Entry loads
 * its ROM file and sets two segment mappings on it before parsing a ZMap at a fixed cursor in that
 * file. The map is named after the file.
 */
using System.Collections.Generic;

namespace ZViewer {
	[ZViewer.ui.UILabel("map.list")]
	public class ZMapListOp : ZMapOp, IZDrawable {
		public ZMapListOp(ZReadContext reader) {
			reader.expectByte(4);
			var length = reader.readByte();
			reader.expectBytes(0, 2);
			
			_entries = reader.readIndirectList<Entry>(length);
			
			_maps = new ZList<ZMapBase>();
			foreach (var entry in _entries) {
				_maps.Add(entry._map);
			}
		}
		
		public void draw(ZDrawContext context) {
			foreach (var map in _maps) {
				map.draw(context);
			}
		}
		
		public struct Entry : IZContent {
			public ZMapBase _map;
			public void parse(ZReadContext reader) {
				var start = reader.readUInt32();
				var end = reader.readUInt32();
				
				var project = reader.project;
				var file = project.rom.getFile(start, end).forced;
				
				// The mappings are set before getContent, so any segment 2 or 3 reference resolved
				// while parsing the map points at the list's file or at the map file itself.
				file.addSegmentMapping(2, reader.file);
				file.addSegmentMapping(3, file);
				
				_map = project.getContent<ZMap>(new ZCursor(project, file, 0x99, 0));
				_map.name = file.name;
			}
		}
		
		[ZViewer.ui.UIContentList] public IEnumerable<ZMapBase> maps { get { return _maps; } } ZList<ZMapBase> _maps;
		
		private ZList<Entry> _entries;
	}
}
