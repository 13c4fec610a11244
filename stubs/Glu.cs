// Stand-in for the Tao Framework's Tao.OpenGl.Glu, which NuGet does not serve: only the members
// ZViewer calls, bound to the system GLU library (Mesa's libGLU.so.1).
using System.Runtime.InteropServices;

namespace Tao.OpenGl
{
    public static class Glu
    {
        const string LIBRARY = "libGLU.so.1";

        [DllImport(LIBRARY)] public static extern int gluBuild2DMipmaps(int target, int internalFormat,
            int width, int height, int format, int type, byte[] data);
        [DllImport(LIBRARY)] public static extern void gluPerspective(double fovy, double aspect, double zNear, double zFar);
    }
}
