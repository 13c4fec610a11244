/*
 * Scans a file in 8-byte steps for a fixed 8-byte pattern, a 0xE7 byte followed by seven zeros,
 * and registers a display list with the project at each match.
 */
namespace ZViewer
{
    public class ZScanForDisplayLists : ZNode
    {
        protected override string createLabel()
        {
            return "display lists";
        }

        public ZScanForDisplayLists(ZProject project, ZFile file)
        {
            int length = file.size;
            int gfxStride = 8;
            // The mapping is added before any list is parsed, so lookups of segment 6 made while
            // parsing see this file.
            file.addSegmentMapping(6, file);
            // Only offsets aligned to 8 are checked, and the last one checked must leave a full 8
            // bytes.
            for (int offset = 0; offset+gfxStride <= length; offset += gfxStride)
            {
                bool isGfx = true;
                if (file[offset] != 0xe7 ) isGfx = false;
                for (int i = 1; i < gfxStride; i++)
                    if (file[offset+i] != 0) isGfx = false;
                if (isGfx)
                    project.getContent<ZDisplayList>(new ZCursor(project, file, 0x99, offset));
            }
        }
    }
}
