/*
 * Parses a display list as a stream of one-byte opcodes into op objects and replays them in order
 * when drawn. Each op constructor reads its own operands from the reader. Opcodes with no
 * dedicated case are kept as ZUnknownOp entries, and parsing continues after them.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using ZViewer.ui;

namespace ZViewer
{
	public class ZDisplayList : ZNode, IZDrawable, IZContent
	{
		private ZList<ZDisplayOp> _ops = new ZList<ZDisplayOp>();
		protected override string createLabel() { return "display.list"; }

		[UIContentList]
		public IEnumerable<ZDisplayOp> ops { get { return _ops; } }

		public void draw(ZDrawContext context)
		{
			// A fresh ZDrawState is built for each call through this overload, so state does not
			// carry over between calls made this way.
			draw(new ZDrawState(context));
		}
		public void draw(ZDrawState state)
		{
			state.checkGL();
			
			foreach(ZDisplayOp op in _ops)
				op.draw(state);
		}
		public void dump(TreeNode root)
		{
		}

		public void parse(ZReadContext reader)
		{
			// The loop's only exit is opcode 0xDF.
			while(true)
			{
				byte opcode = reader.readByte();

				switch(opcode)
				{
					case 0x01: addChild(new ZLoadVerticesOp(reader));			break;
					case 0x03: addChild(new ZCullVerticesOp(reader));			break;
					case 0x05:
					// Both opcodes share one op type; the opcode is passed on so the op can tell
					// them apart.
					case 0x06: addChild(new ZDrawTrianglesOp(opcode, reader));	break;

					case 0xD7: addChild(new ZTextureOp(reader)); break;
					
					// These three sync commands are checked with expectBytes and kept only as
					// named entries.
					case 0xE6: reader.expectBytes(0, 7); addChild(new ZSimpleOp("sync.load"));	break;
					case 0xE7: reader.expectBytes(0, 7); addChild(new ZSimpleOp("sync.pipe"));	break;
					case 0xE8: reader.expectBytes(0, 7); addChild(new ZSimpleOp("sync.tile"));	break;
					
					case 0xD9:
						addChild(new ZGeometryModeOp(reader));
						break;
					
					case 0xDE:
					{
						addChild(new ZCallOp(reader));
						break;
					}
					
					case 0xDF:
					{
						reader.expectBytes(0, 7);
						// The end op is added before returning, so the list shows its terminator.
						addChild(new ZEndOp());
						return;
					}
					
					
					case 0xF0: addChild(new ZLoadTexturePaletteOp(reader)); break;
					case 0xF2: addChild(new ZSetTileSizeOp(reader)); break;
					case 0xF3: addChild(new ZLoadBlockOp(reader)); break;
					case 0xF4: addChild(new ZLoadTileOp(reader)); break;
					case 0xF5: addChild(new ZSetTileOp(reader)); break;
					
					case 0xFD: addChild(new ZSetImageOp(reader)); break;

					default:
					{
						addChild(new ZUnknownOp(opcode, reader));
						break;
					}
				}
			}
		}

		private void addChild(ZDisplayOp op)
		{
			_ops.Add(op);
		}
	}
}
