/*
 * Converts packed texture data into 32-bit RGBA bytes and uploads the result as an OpenGL texture.
 * ZImage.parse picks an IPixelParser from the format and bit size in its Desc. parsePixels then
 * calls that parser once per row, and each call writes width pixels of four bytes (r, g, b, a)
 * into one shared output array while advancing the shared ZReadContext. Colour-indexed parsers
 * look pixels up in a ZPalette, whose entries are 16-bit colours decoded by ZColorExtract.rgba16,
 * so a palette must be parsed before any image that uses it. loadTexture then hands the finished
 * bytes to OpenGL.
 */
using System;

namespace ZViewer
{
  public static class ZColorExtract
  {
    /// <summary>
    /// Splits a 16-bit 5-5-5-1 pixel, with red in the top bits, and stretches each 5-bit channel to
    /// 0–255 with v * 255 / 31: 31 gives 255, and 16 gives 4080 / 31 = 131. The 1-bit alpha becomes
    /// 0 or 255.
    /// </summary>
    public static ZColorRGBA rgba16(ushort pixel)
    {
      ZColorRGBA output;

      output.r = (byte)((((pixel >> 11) & 0x1f) * 255) / 31);
      output.g = (byte)((((pixel >> 6) & 0x1f) * 255) / 31);
      output.b = (byte)((((pixel >> 1) & 0x1f) * 255) / 31);
      output.a = (byte)((((pixel >> 0) & 0x01) * 255) / 1);

      return output;
    }
  }

  public class Rgba16PixelParser : IPixelParser
  {
    /// <summary>
    /// Applies the same 5-5-5-1 expansion as ZColorExtract.rgba16, written inline, and reads two
    /// bytes per pixel.
    /// </summary>
    public void parseRow(int width, ZReadContext reader, byte[] outData, int index)
    {
      while (width > 0)
      {
        ushort pixels = reader.readUInt16();
        outData[index++] = (byte)((((pixels >> 11) & 0x1f) * 255) / 31);
        outData[index++] = (byte)((((pixels >> 6) & 0x1f) * 255) / 31);
        outData[index++] = (byte)((((pixels >> 1) & 0x1f) * 255) / 31);
        outData[index++] = (byte)(((pixels >> 0) & 0x01) * 255);

        --width;
      }
    }
  }

  public class Rgba32PixelParser: IPixelParser
  {
    public void parseRow(int width, ZReadContext reader, byte[] outData, int index)
    {
      while (width > 0)
      {
        uint pixels = reader.readUInt32();
        // Channels are taken from the top byte down, so the word's highest byte becomes red and
        // its lowest byte becomes alpha.
        outData[index++] = (byte)((pixels >> 24) & 0xff);
        outData[index++] = (byte)((pixels >> 16) & 0xff);
        outData[index++] = (byte)((pixels >> 8) & 0xff);
        outData[index++] = (byte)((pixels >> 0) & 0xff);
        
        --width;
      }
    }
  }

  public class Ia4PixelParser: IPixelParser
  {
    /// <summary>
    /// Each byte holds two pixels, high nibble first. Each nibble is 2 bits of intensity then 2
    /// bits of alpha, scaled by 255 / 3 to 0, 85, 170 or 255, and the intensity fills r, g and b.
    /// </summary>
    public void parseRow(int width, ZReadContext reader, byte[] outData, int index)
    {
      while (width > 0)
      {
        // two pixels per byte
        byte pixels = reader.readByte();
        byte lum = (byte)((((pixels >> 6) & 0x03) * 255) / 3);
        byte alpha = (byte)((((pixels >> 4) & 0x03) * 255) / 3);
        outData[index++] = lum;
        outData[index++] = lum;
        outData[index++] = lum;
        outData[index++] = alpha;

        --width;
        // Returning here keeps an odd width from writing a pixel past the row; the low nibble of
        // the last byte is then read but not used.
        if (width == 0)
        {
          return;
        }
        
        lum = (byte)((((pixels >> 2) & 0x03) * 255) / 3);
        alpha = (byte)((((pixels >> 0) & 0x03) * 255) / 3);
        outData[index++] = lum;
        outData[index++] = lum;
        outData[index++] = lum;
        outData[index++] = alpha;
        
        --width;
      }
    }
  }

  public class Ia8PixelParser: IPixelParser
  {
    public void parseRow(int width, ZReadContext reader, byte[] outData, int index)
    {
      while (width > 0)
      {
        byte pixel = reader.readByte();
        // Intensity is the high nibble and alpha the low one, each scaled by 255 / 15, so a nibble
        // of 8 gives 136.
        byte lum = (byte)((((pixel >> 4) & 0x0f) * 255) / 15);
        byte alpha = (byte)((((pixel >> 0) & 0x0f) * 255) / 15);
        outData[index++] = lum;
        outData[index++] = lum;
        outData[index++] = lum;
        outData[index++] = alpha;

        --width;
      }
    }
  }

  public class Ia16PixelParser: IPixelParser
  {
    public void parseRow(int width, ZReadContext reader, byte[] outData, int index)
    {
      while (width > 0)
      {
        // Two bytes per pixel, intensity then alpha, copied without scaling.
        byte lum = reader.readByte();
        byte alpha = reader.readByte();
        outData[index++] = lum;
        outData[index++] = lum;
        outData[index++] = lum;
        outData[index++] = alpha;

        --width;
      }
    }
  }

  public class I4PixelParser: IPixelParser
  {
    public void parseRow(int width, ZReadContext reader, byte[] outData, int index)
    {
      while (width > 0)
      {
        byte input = reader.readByte();
        // The 4-bit intensity is scaled to 0–255 in steps of 17 and written to all four channels.
        // Alpha therefore equals intensity, so black pixels come out fully transparent.
        byte pixel = (byte)((((input >> 4) & 0x0f) * 255) / 15);
        outData[index++] = pixel;
        outData[index++] = pixel;
        outData[index++] = pixel;
        outData[index++] = pixel;

        --width;
        // Same odd-width rule as Ia4PixelParser: the low nibble of the final byte is read but not
        // written.
        if (width == 0)
        {
          return;
        }

        pixel = (byte)((((input >> 0) & 0x0f) * 255) / 15);
        outData[index++] = pixel;
        outData[index++] = pixel;
        outData[index++] = pixel;
        outData[index++] = pixel;
        
        --width;
      }
    }
  }

  public class I8PixelParser: IPixelParser
  {
    public void parseRow(int width, ZReadContext reader, byte[] outData, int index)
    {
      while (width > 0)
      {
        byte pixel = reader.readByte();
        // The byte is used unchanged for r, g, b and alpha.
        outData[index++] = pixel;
        outData[index++] = pixel;
        outData[index++] = pixel;
        outData[index++] = pixel;

        --width;
      }
    }
  }

  public class CI4PixelParser: IPixelParser
  {
    public CI4PixelParser(ZPalette palette)
    {
      _palette = palette;
    }

    public void parseRow(int width, ZReadContext reader, byte[] outData, int index)
    {
      while (width > 0)
      {
        byte pixels = reader.readByte();
        // The high nibble indexes the palette first, so only the first 16 entries are reachable.
        // An index past the palette's entryCount throws IndexOutOfRangeException from the array
        // lookup.
        int i1 = (pixels >> 4) & 0xf;
        ZColorRGBA pixel = _palette[i1];
        outData[index++] = pixel.r;
        outData[index++] = pixel.g;
        outData[index++] = pixel.b;
        outData[index++] = pixel.a;

        --width;
        if (width == 0)
        {
          return;
        }

        i1 = pixels & 0xf;
        pixel = _palette[i1];
        outData[index++] = pixel.r;
        outData[index++] = pixel.g;
        outData[index++] = pixel.b;
        outData[index++] = pixel.a;

        --width;
      }
    }

    private ZPalette _palette;
  }

  public class CI8PixelParser: IPixelParser
  {
    public CI8PixelParser(ZPalette palette)
    {
      _palette = palette;
    }

    public void parseRow(int width, ZReadContext reader, byte[] outData, int index)
    {
      while (width > 0)
      {
        byte input = reader.readByte();
        // The byte indexes up to 256 palette entries directly.
        ZColorRGBA pixel = _palette[input];

        outData[index++] = pixel.r;
        outData[index++] = pixel.g;
        outData[index++] = pixel.b;
        outData[index++] = pixel.a;
        --width;
      }
    }

    private ZPalette _palette;
  }

  public class DefaultPixelParser : IPixelParser
  {
    public void parseRow(int width, ZReadContext reader, byte[] outData, int index)
    {
      // Fallback for unsupported formats. It fills the row with opaque red and reads nothing, so
      // parsePixels skips the full pitch and the reader still lands on the next row.
      while (width > 0)
      {
        outData[index++] = 255;
        outData[index++] = 0;
        outData[index++] = 0;
        outData[index++] = 255;
        --width;
      }
    }
  }

  public class ZImage : IZContent<ZImage.Desc>
  {
    /// <summary>
    /// pitch is the byte distance between row starts in the source data. sizeShift selects the bits
    /// per pixel as 4 &lt;&lt; sizeShift, and palette is used only by the CI formats.
    /// </summary>
    public struct Desc
    {
      public ZImageFormat format;
      public int sizeShift;
      public int width;
      public int height;
      public int pitch;
      public ZPalette palette;
    }

    /// <summary>
    /// A 1×1 image of four zero bytes, one transparent black pixel, until parse replaces it.
    /// </summary>
    public ZImage() : this(new byte[4], 1, 1)
    {

    }

    public ZImage(byte[] rgbaBytes, int width, int height)
    {
      _rgbaBytes = rgbaBytes;
      _width = width;
      _height = height;
    }

    /// <summary>
    /// Binds textureId and uploads the RGBA bytes, so it needs a current OpenGL context.
    /// gluBuild2DMipmaps builds the mipmap chain that the GL_LINEAR_MIPMAP_LINEAR minifying filter
    /// samples; without those levels the texture would be incomplete under that filter.
    /// </summary>
    public void loadTexture(uint textureId)
    {
      Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, textureId);

      Tao.OpenGl.Gl.glTexImage2D(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0,
        Tao.OpenGl.Gl.GL_RGBA8, _width, _height, 0,
        Tao.OpenGl.Gl.GL_RGBA, Tao.OpenGl.Gl.GL_UNSIGNED_BYTE, _rgbaBytes);

      Tao.OpenGl.Glu.gluBuild2DMipmaps(Tao.OpenGl.Gl.GL_TEXTURE_2D,
        Tao.OpenGl.Gl.GL_RGBA, _width, _height, 
        Tao.OpenGl.Gl.GL_RGBA, Tao.OpenGl.Gl.GL_UNSIGNED_BYTE, _rgbaBytes);

      Tao.OpenGl.Gl.glTexParameteri(Tao.OpenGl.Gl.GL_TEXTURE_2D, 
        Tao.OpenGl.Gl.GL_TEXTURE_MIN_FILTER, Tao.OpenGl.Gl.GL_LINEAR_MIPMAP_LINEAR);
      Tao.OpenGl.Gl.glTexParameteri(Tao.OpenGl.Gl.GL_TEXTURE_2D, 
        Tao.OpenGl.Gl.GL_TEXTURE_MAG_FILTER, Tao.OpenGl.Gl.GL_LINEAR);
    }

    private static void parsePixels(IPixelParser parser, ZReadContext reader, int width, int height, int pitch, byte[] outData)
    {
      // A zero or negative pitch is rejected before anything is read.
      if (pitch <= 0)
      {
        throw new Exception("Bad image pitch");
      }
      
      int index = 0;
      while (height > 0)
      {
        // Measures how many bytes the row parser consumed and skips the rest of the pitch, so each
        // row starts pitch bytes after the previous one. Example: width 10 in I4 reads 5 bytes,
        // and with pitch 8 the reader then skips 3.
        int start = reader.currentOffset;
        parser.parseRow(width, reader, outData, index);
        int end = reader.currentOffset;
        int distance = end - start;
        reader.skipBytes(pitch - distance);

        // Output rows are packed with no padding, at four bytes per pixel.
        index += 4 * width;
        
        --height;
      }
    }

    private static IPixelParser getPixelParser(ZImageFormat format, int sizeShift, ZPalette palette)
    {
      // sizeShift values 0, 1, 2 and 3 give 4, 8, 16 and 32 bits per pixel. Any pair not listed,
      // such as RGBA at 8 bits or a sizeShift outside that range, falls out of the switch to the
      // default parser.
      int size = 4 << sizeShift;

      switch (format)
      {
        case ZImageFormat.RGBA:
          switch (size)
          {
            case 16: return new Rgba16PixelParser();
            case 32: return new Rgba32PixelParser();
          }
          break;

        case ZImageFormat.IA:
          switch (size)
          {
            case 4: return new Ia4PixelParser();
            case 8: return new Ia8PixelParser();
            case 16: return new Ia16PixelParser();
          }
          break;

        case ZImageFormat.I:
          switch (size)
          {
            case 4: return new I4PixelParser();
            case 8: return new I8PixelParser();
          }
          break;

        case ZImageFormat.CI:
          switch (size)
          {
            case 4: return new CI4PixelParser(palette);
            case 8: return new CI8PixelParser(palette);
          }
          break;
      }

      //default
      return new DefaultPixelParser();
    }

    public void parse(ZReadContext reader, ZImage.Desc desc)
    {
      // The array is sized from the Desc's width and height. The previous pixels stay in place
      // until parsing finishes, so a parse that throws leaves the old image untouched.
      byte[] outData = new byte[desc.width * desc.height * 4];

      IPixelParser parser = getPixelParser(desc.format, desc.sizeShift, desc.palette);
      parsePixels(parser, reader, desc.width, desc.height, desc.pitch, outData);
      
      // save off
      _rgbaBytes = outData;
      _width = desc.width;
      _height = desc.height;
    }

    private byte[] _rgbaBytes;
    private int _width;
    private int _height;
  }

  public class ZPalette : IZContent<ZPalette.Desc>
  {
    public struct Desc
    {
      public int entryCount;
      public ZImageFormat format;
    }

    public ZPalette()
    {

    }

    public ZColorRGBA this[int index]
    {
      get
      {
        // Throws if parse has not run, because the array is still null, or if the index is outside
        // 0 to entryCount - 1.
        return _colors[index];
      }
    }

    /// <summary>
    /// Reads entryCount 16-bit entries in order, two bytes each, and replaces any earlier colours;
    /// a 16-entry palette consumes 32 bytes.
    /// </summary>
    public void parse(ZReadContext reader, ZPalette.Desc desc)
    {
      _colors = new ZColorRGBA[desc.entryCount];

      for (int i = 0; i < _colors.Length; i++)
      {
        _colors[i] = ZColorExtract.rgba16(reader.readUInt16());
      }
    }

    private ZColorRGBA[] _colors;
  }
}
