/*
 * Opens one EGL display for the whole test process through Mesa's surfaceless platform. Each
 * instance then picks a pbuffer-capable config with at least 16 depth bits, binds desktop OpenGL,
 * creates a context and a 64x64 surface, and makes them current; Dispose releases them. The tests
 * wrap each drawing call in a using block, so each context is made and dropped on the test's own
 * thread.
 */
using System;
using System.Runtime.InteropServices;

namespace ZViewer.Tests
{
    /// <summary>
    /// A real OpenGL context for the tests that draw: Mesa's EGL on a small off-screen pbuffer,
    /// current on the calling thread until disposed. In the viewer the host window's control makes
    /// the context; drawing without one crashes inside GLU.
    /// </summary>
    sealed class GlContext : IDisposable
    {
        const string Egl = "libEGL.so.1";
        const int EGL_PLATFORM_SURFACELESS_MESA = 0x31DD;
        const int EGL_PBUFFER_BIT = 0x0001;
        const int EGL_DEPTH_SIZE = 0x3025;
        const int EGL_SURFACE_TYPE = 0x3033;
        const int EGL_NONE = 0x3038;
        const int EGL_HEIGHT = 0x3056;
        const int EGL_WIDTH = 0x3057;
        const int EGL_OPENGL_API = 0x30A2;

        [DllImport(Egl)] static extern IntPtr eglGetPlatformDisplay(int platform, IntPtr nativeDisplay, IntPtr attributes);
        [DllImport(Egl)] static extern bool eglInitialize(IntPtr display, out int major, out int minor);
        [DllImport(Egl)] static extern bool eglChooseConfig(IntPtr display, int[] attributes, out IntPtr config, int size, out int count);
        [DllImport(Egl)] static extern bool eglBindAPI(int api);
        [DllImport(Egl)] static extern IntPtr eglCreateContext(IntPtr display, IntPtr config, IntPtr share, int[] attributes);
        [DllImport(Egl)] static extern IntPtr eglCreatePbufferSurface(IntPtr display, IntPtr config, int[] attributes);
        [DllImport(Egl)] static extern bool eglMakeCurrent(IntPtr display, IntPtr draw, IntPtr read, IntPtr context);
        [DllImport(Egl)] static extern bool eglDestroySurface(IntPtr display, IntPtr surface);
        [DllImport(Egl)] static extern bool eglDestroyContext(IntPtr display, IntPtr context);

        /// <summary>
        /// A failed eglInitialize throws inside the static initializer, so the first GlContext gets
        /// a TypeInitializationException, and every later one fails the same way.
        /// </summary>
        static readonly IntPtr _display = openDisplay();

        IntPtr _surface;
        IntPtr _context;

        static IntPtr openDisplay()
        {
            // The surfaceless platform needs no native display, hence the zero handle and no
            // attribute list.
            var display = eglGetPlatformDisplay(EGL_PLATFORM_SURFACELESS_MESA, IntPtr.Zero, IntPtr.Zero);
            int major, minor;
            if (!eglInitialize(display, out major, out minor))
                throw new Exception("no EGL display");
            return display;
        }

        public GlContext()
        {
            IntPtr config;
            int count;
            // Attributes are key and value pairs closed by EGL_NONE. Room for one config means
            // count is 0 or 1, and it is checked only after the context and surface calls.
            eglChooseConfig(_display, new[] { EGL_SURFACE_TYPE, EGL_PBUFFER_BIT, EGL_DEPTH_SIZE, 16, EGL_NONE }, out config, 1, out count);
            // Without this bind EGL's default API is OpenGL ES, which lacks fixed-function calls
            // such as glBegin in the Gl binding.
            eglBindAPI(EGL_OPENGL_API);
            _context = eglCreateContext(_display, config, IntPtr.Zero, new[] { EGL_NONE });
            _surface = eglCreatePbufferSurface(_display, config, new[] { EGL_WIDTH, 64, EGL_HEIGHT, 64, EGL_NONE });
            // A failed create returns a null handle, which makes eglMakeCurrent fail, so this
            // check also reports a failed create.
            if (count != 1 || !eglMakeCurrent(_display, _surface, _surface, _context))
                throw new Exception("no OpenGL context");
        }

        public void Dispose()
        {
            // Releasing first means neither object is current on this thread when it is destroyed.
            // The shared display stays open for the next instance.
            eglMakeCurrent(_display, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            eglDestroySurface(_display, _surface);
            eglDestroyContext(_display, _context);
        }
    }
}
