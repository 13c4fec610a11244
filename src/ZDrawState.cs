/*
 * Carries the renderer's state while a display list is drawn. Commands store tile descriptors,
 * tile sizes, image and texture options and mode flags in its public fields, and flush turns that
 * state into GL calls just before triangles are drawn. A texture resolves in two steps: load
 * commands copy the current image options into a tmem slot, and loadTexture later reads the slot
 * named by a tile descriptor to build a ZImage, which ZDrawContext turns into a cached GL texture.
 * Commands that fill these fields must run before the ones that read them.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using Tao.OpenGl;

#endregion

namespace ZViewer
{
    public class ZDrawState
    {
        #region Constructors

        public ZDrawState(ZDrawContext context)
        {
            this.context = context;
        }

        #endregion

        #region Data

        /// <summary>
        /// Copies the current image options into the tmem slot of the descriptor at tile.tileIdx,
        /// so a set-image and a set-tile for that index must already have run.
        /// </summary>
        public void loadTile(ZTileOptions tile)
        {
            tmemImageOptions[setTileOptions[tile.tileIdx].tmem] =
                imageOptions;
        }

        #endregion

        #region Error checking

        public void checkGL()
        {
            int err = Gl.glGetError();
            if (err != Gl.GL_NO_ERROR)
            {
                throw new Exception("GL Error!!!");
            }
        }

        #endregion

        #region Textures

        public void loadTexturePalette(ZSetTileSizeOptions paletteOptions)
        {
            // The entry count spans minS to maxS inclusive, so 0 to 15 gives 16 entries. minS plus
            // minT is the offset from the current image data where the palette starts.
            int width = (int) (paletteOptions.maxS - paletteOptions.minS) + 1;
            int addr = (int) (paletteOptions.minS + paletteOptions.minT);
            ZCursor cursor = imageOptions.dataCursor.offsetTo(addr);
            tilePalette = cursor.project.getContent<ZPalette,
                ZPalette.Desc>(cursor, new ZPalette.Desc
                {
                    entryCount = width,
                    format = ZImageFormat.RGBA,
                });
        }

        public uint loadTexture(ZSetTileOptions tileOptions,
            ZSetTileSizeOptions tileSize)
        {
            // The image comes from whatever was last loaded into this tile's tmem slot. An empty
            // cursor there means there is no texture, and the result is 0.
            ZSetImageOptions imageOptions =
                tmemImageOptions[tileOptions.tmem];
            if (imageOptions.dataCursor.isNull)
            {
                return 0;
            }

            int width = (int) (tileSize.maxS - tileSize.minS) + 1;
            int height = (int) (tileSize.maxT - tileSize.minT) + 1;
            ZImageFormat format =
                (ZImageFormat) tileOptions.format;
            int sizeShift = (int) tileOptions.size;

            // A size of 0 to 3 gives 4, 8, 16 or 32 bits per texel, and the pitch rounds up to
            // whole bytes. For example, 3 texels at 4 bits are 12 bits and take 2 bytes, and 32
            // texels at 16 bits take 64 bytes.
            int bitsPerTexel = (4 << sizeShift);

            int bitsPerRow = width * bitsPerTexel;
            int rowPitch = (bitsPerRow + 7) / 8;

            ZCursor dataCursor = imageOptions.dataCursor;
            // Only the CI format gets the palette from the last palette load; other formats get
            // none.
            ZImage image = dataCursor.project.getContent<ZImage,
                ZImage.Desc>(dataCursor, new ZImage.Desc
                {
                    format = format,
                    sizeShift = sizeShift,
                    width = width,
                    height = height,
                    pitch = rowPitch,
                    palette = (format == ZImageFormat.CI) ?
                        tilePalette : null,
                });

            // z64 textures are 32x32 in normalized coordinates (+/-
            // 0.5) rather than +/- 1.0.
            textureScaleS = (1.0f / 32.0f) / width;
            // For a tile 32 texels wide, the S scale is 1/32/32 = 1/1024.
            textureScaleT = (1.0f / 32.0f) / height;

            if (image == null)
            {
                return 0;
            }

            // Identical images reuse one GL texture through the context's cache.
            return context.getTextureID(image);
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Must run outside glBegin/glEnd, since GL state cannot change between them. When
        /// texturing is on, the tile chosen by the texture options supplies both the descriptor and
        /// the size, and a result of 0 disables texturing for this draw.
        /// </summary>
        public void flush()
        {
            if (textureOptions.enable)
            {
                int tile = (int) textureOptions.tile;
                uint textureID = loadTexture(setTileOptions[tile],
                    setTileSizes[tile]);
                if (textureID != 0)
                {
                    Gl.glEnable(Gl.GL_TEXTURE_2D);
                    Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureID);
                    Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER,
                        Gl.GL_LINEAR_MIPMAP_LINEAR);
                    Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER,
                        Gl.GL_LINEAR);
                }
                else
                {
                    Gl.glDisable(Gl.GL_TEXTURE_2D);
                }
                ZSetTileOptions o = setTileOptions[tile];
                setTextureAddressMode(Gl.GL_TEXTURE_WRAP_S, o.sOptions);
                setTextureAddressMode(Gl.GL_TEXTURE_WRAP_T, o.tOptions);
            }
            else
            {
                Gl.glDisable(Gl.GL_TEXTURE_2D);
            }

            // Of the mode flags kept below, only depth test is pushed to GL here.
            setModeGL(Gl.GL_DEPTH_TEST, enableDepthTest);
        }

        private void setTextureAddressMode(int axis,
            ZTextureAddressOptions options)
        {
            int mode;
            if (options.clamp && options.mirror)
            {
                mode = Gl.GL_MIRROR_CLAMP_TO_EDGE_EXT;
            }
            else if (options.clamp)
            {
                mode = Gl.GL_CLAMP_TO_EDGE;
            }
            else if (options.mirror)
            {
                mode = Gl.GL_MIRRORED_REPEAT;
            }
            else
            {
                mode = Gl.GL_REPEAT;
            }
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, axis, mode);
        }

        private void setModeGL(int mode, bool enable)
        {
            if (enable)
            {
                Gl.glEnable(mode);
            }
            else
            {
                Gl.glDisable(mode);
            }
        }

        #endregion

        #region State

        public ZDrawContext context;

        /// <summary>
        /// Null until the first vertex load creates it. It then grows to the highest end index
        /// loaded and keeps earlier entries.
        /// </summary>
        public List<ZVertex> vertices;

        public ZTextureOptions textureOptions;
        /// <summary>
        /// Eight entries, indexed by tile number; set-tile masks its index to the range 0 to 7.
        /// </summary>
        public ZSetTileOptions[] setTileOptions =
            new ZSetTileOptions[8];
        public ZSetTileSizeOptions[] setTileSizes =
            new ZSetTileSizeOptions[8];
        /// <summary>
        /// Indexed by the tmem field of a tile descriptor. That field is 9 bits, so all 512 slots
        /// can be reached.
        /// </summary>
        public ZSetImageOptions[] tmemImageOptions =
            new ZSetImageOptions[512];
        public ZTile[] tiles = new ZTile[8];
        public ZSetImageOptions imageOptions;
        public ZPalette tilePalette;
        public float textureScaleS = 0.0f;
        public float textureScaleT = 0.0f;
        public bool enableDepthTest = true;
        public bool enableSmoothShading = true;
        public bool enableCullFrontFaces;
        public bool enableCullBackFaces;
        public bool enableFog;
        public bool enableLighting;
        public bool enableTextureCoordGeneration;
        public bool enableTextureCoordGenerationLinear;

        #endregion
    }
}
