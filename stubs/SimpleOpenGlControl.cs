// Plain stand-in for the Tao Framework's Tao.Platform.Windows.SimpleOpenGlControl, which NuGet does
// not serve. Making a window's OpenGL rendering context is host work and is not rebuilt here: the
// control is an ordinary UserControl, and InitializeContexts makes no context.
namespace Tao.Platform.Windows
{
    public class SimpleOpenGlControl : System.Windows.Forms.UserControl
    {
        public void InitializeContexts()
        {
        }
    }
}
