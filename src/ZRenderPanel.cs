/*
 * Hosts a WinForms OpenGL control inside a WPF DockPanel and draws the bound content into it.
 * Keyboard and mouse handlers move or rotate a ZCameraModel and request a repaint. The paint
 * handler clears the buffers, sets a perspective projection, binds the camera and asks the content
 * to draw with the panel's ZDrawContext. The content property moves the invalidation subscription
 * from the old content to the new, so content that raises invalidated triggers a repaint.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;

using System.Windows.Forms;
using System.Windows.Forms.Integration;

using Tao.OpenGl;
using Tao.Platform;

#endregion

namespace ZViewer
{
    public class ZRenderPanel : DockPanel
    {
        #region Constructors

        public ZRenderPanel()
        {
            // One delegate is kept so that the same instance is added to and removed from content
            // invalidation events.
            _invalidateHandler = new ZInvalidatedHandler(invalidate);

            _glControl = new Tao.Platform.Windows.SimpleOpenGlControl();
            // Contexts are initialized before the handlers are attached. The control is then
            // wrapped in a WindowsFormsHost, since a DockPanel holds only WPF elements.
            _glControl.InitializeContexts();
            _glControl.Paint +=
                new PaintEventHandler( handlePaint );
            _glControl.MouseDown +=
                new System.Windows.Forms.MouseEventHandler(
                    handleMouseDown );
            _glControl.MouseUp +=
                new System.Windows.Forms.MouseEventHandler( handleMouseUp );
            _glControl.MouseMove +=
                new System.Windows.Forms.MouseEventHandler( handleMouseMove );
            _glControl.KeyPress +=
                new KeyPressEventHandler( handleKeyPress );

            WindowsFormsHost host = new WindowsFormsHost();
            host.Child = _glControl;
            Children.Add(host);
        }

        #endregion

        #region Event Handling

        private void handleKeyPress(object sender, KeyPressEventArgs e)
        {
            // W, A, S and D move the camera by (0,1), (-1,0), (0,-1) and (1,0); other keys are
            // ignored.
            switch (e.KeyChar)
            {
                case 'w': _camera.translate(0, 1);
                          _glControl.Invalidate();
                          break;
                case 'a': _camera.translate(-1, 0);
                          _glControl.Invalidate();
                          break;
                case 's': _camera.translate(0, -1);
                          _glControl.Invalidate();
                          break;
                case 'd': _camera.translate(1, 0);
                          _glControl.Invalidate();
                          break;
            }
        }

        private void handleMouseMove(object sender,
            System.Windows.Forms.MouseEventArgs e)
        {
            if (!_mouseDown)
            {
                return;
            }
            // Rotation uses the change since the last event, so a move from x 100 to 104 rotates
            // by 4 on the first axis. The stored position is then updated so the next delta starts
            // from here.
            _camera.rotate(e.X - _mouseX, e.Y - _mouseY);
            _mouseX = e.X;
            _mouseY = e.Y;
            _glControl.Invalidate();
        }

        private void handleMouseUp(object sender,
            System.Windows.Forms.MouseEventArgs e)
        {
            _glControl.Capture = false;
            _mouseDown = false;
        }

        private void handleMouseDown(object sender,
            System.Windows.Forms.MouseEventArgs e)
        {
            // Capturing the mouse keeps move and up events arriving while the button is held
            // outside the control.
            _glControl.Capture = true;
            _mouseDown = true;
            _mouseX = e.X;
            _mouseY = e.Y;
        }

        private bool _mouseDown = false;
        private int _mouseX;
        private int _mouseY;

        #endregion

        #region Rendering

        private void handlePaint(object sender, PaintEventArgs e)
        {
            int width = _glControl.Width;
            int height = _glControl.Height;

            Gl.glViewport(0, 0, width, height);
            Gl.glClearColor(0.5f, 0.5f, 0.5f, 1);
            Gl.glClearDepth(1);
            Gl.glClearStencil(0);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT |
                Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_STENCIL_BUFFER_BIT);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            // The aspect ratio follows the control's size, so 800 by 600 gives about 1.33. It is
            // used with a 60 degree field of view and a depth range of 0.1 to 100000.
            float aspect = (float) width / height;
            Glu.gluPerspective(60, aspect, 0.1f, 100000);

            _camera.bind();

            // White color, no culling and depth test on form each frame's starting GL state; the
            // content's own flush may then change depth test.
            Gl.glColor4f(1, 1, 1, 1);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            IZDrawable drawable = content;
            if (drawable != null)
            {
                drawable.draw(_context);
            }
        }

        private Tao.Platform.Windows.SimpleOpenGlControl _glControl;

        public ZCameraModel camera
        {
            get { return _camera; }
        }

        private ZDrawContext _context = new ZDrawContext();
        private ZCameraModel _camera = new ZCameraModel();

        #endregion

        #region Content

        public IZDrawable content
        {
            get { return (IZDrawable) GetValue(contentProperty); }
            set { SetValue(contentProperty, value); }
        }

        public static readonly DependencyProperty contentProperty =
            DependencyProperty.Register("content", typeof(IZDrawable),
                typeof(ZRenderPanel),
                new PropertyMetadata(contentChanged));

        private static void contentChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((ZRenderPanel) d).contentChanged((IZDrawable) e.OldValue,
                (IZDrawable) e.NewValue);
        }

        private void contentChanged(IZDrawable oldVal, IZDrawable newVal)
        {
            // The old content is unhooked first, so a replaced object no longer triggers repaints
            // here.
            if (oldVal != null && oldVal is IZInvalidation)
            {
                ((IZInvalidation)oldVal).invalidated -= _invalidateHandler;
            }
            if (newVal != null && newVal is IZInvalidation)
            {
                ((IZInvalidation)newVal).invalidated += _invalidateHandler;
            }
            // Repaints after any change, including a change to null, which leaves only the cleared
            // background.
            invalidate();
        }

        #endregion

        #region Invalidation

        private void invalidate()
        {
            _glControl.Invalidate();
        }

        private ZInvalidatedHandler _invalidateHandler;

        #endregion
    }
}
