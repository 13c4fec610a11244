// Stand-in for the Tao Framework's Tao.OpenGl.Gl, which NuGet does not serve: only the members
// ZViewer calls, bound to the system OpenGL library (Mesa's libGL.so.1), with OpenGL's own values.
using System.Runtime.InteropServices;

namespace Tao.OpenGl
{
    public static class Gl
    {
        const string LIBRARY = "libGL.so.1";

        public const int GL_NO_ERROR = 0;
        public const int GL_LINES = 0x0001;
        public const int GL_TRIANGLES = 0x0004;
        public const int GL_DEPTH_BUFFER_BIT = 0x0100;
        public const int GL_STENCIL_BUFFER_BIT = 0x0400;
        public const int GL_COLOR_BUFFER_BIT = 0x4000;
        public const int GL_CULL_FACE = 0x0B44;
        public const int GL_DEPTH_TEST = 0x0B71;
        public const int GL_TEXTURE_2D = 0x0DE1;
        public const int GL_UNSIGNED_BYTE = 0x1401;
        public const int GL_MODELVIEW = 0x1700;
        public const int GL_PROJECTION = 0x1701;
        public const int GL_RGBA = 0x1908;
        public const int GL_LINEAR = 0x2601;
        public const int GL_LINEAR_MIPMAP_LINEAR = 0x2703;
        public const int GL_TEXTURE_MAG_FILTER = 0x2800;
        public const int GL_TEXTURE_MIN_FILTER = 0x2801;
        public const int GL_TEXTURE_WRAP_S = 0x2802;
        public const int GL_TEXTURE_WRAP_T = 0x2803;
        public const int GL_REPEAT = 0x2901;
        public const int GL_RGBA8 = 0x8058;
        public const int GL_CLAMP_TO_EDGE = 0x812F;
        public const int GL_MIRRORED_REPEAT = 0x8370;
        public const int GL_MIRROR_CLAMP_TO_EDGE_EXT = 0x8743;

        [DllImport(LIBRARY)] public static extern void glBegin(int mode);
        [DllImport(LIBRARY)] public static extern void glBindTexture(int target, uint texture);
        [DllImport(LIBRARY)] public static extern void glClear(int mask);
        [DllImport(LIBRARY)] public static extern void glClearColor(float red, float green, float blue, float alpha);
        [DllImport(LIBRARY)] public static extern void glClearDepth(double depth);
        [DllImport(LIBRARY)] public static extern void glClearStencil(int s);
        [DllImport(LIBRARY)] public static extern void glColor4f(float red, float green, float blue, float alpha);
        [DllImport(LIBRARY)] public static extern void glDisable(int cap);
        [DllImport(LIBRARY)] public static extern void glEnable(int cap);
        [DllImport(LIBRARY)] public static extern void glEnd();
        /// <summary>
        /// OpenGL writes n names into the array it is given, but this binding's out value has room
        /// for only one name, so callers must pass n as 1.
        /// </summary>
        [DllImport(LIBRARY)] public static extern void glGenTextures(int n, out uint textures);
        [DllImport(LIBRARY)] public static extern int glGetError();
        [DllImport(LIBRARY)] public static extern void glLoadIdentity();
        [DllImport(LIBRARY)] public static extern void glMatrixMode(int mode);
        [DllImport(LIBRARY)] public static extern void glPopMatrix();
        [DllImport(LIBRARY)] public static extern void glPushMatrix();
        [DllImport(LIBRARY)] public static extern void glRotatef(float angle, float x, float y, float z);
        [DllImport(LIBRARY)] public static extern void glTexCoord2f(float s, float t);
        [DllImport(LIBRARY)] public static extern void glTexImage2D(int target, int level, int internalformat,
            int width, int height, int border, int format, int type, byte[] pixels);
        [DllImport(LIBRARY)] public static extern void glTexParameteri(int target, int pname, int param);
        [DllImport(LIBRARY)] public static extern void glTranslatef(float x, float y, float z);
        [DllImport(LIBRARY)] public static extern void glVertex3f(float x, float y, float z);
        [DllImport(LIBRARY)] public static extern void glViewport(int x, int y, int width, int height);
    }
}
