/*
 * Builds the viewer's main form: a split layout with WPF lists of project files and scenes on the
 * left, and tabs on the right for an OpenGL view, an outline and a tree. After the GL context is
 * initialized, the user picks a ROM file, which is parsed into a module and added to the tree;
 * cancelling closes the form. Selecting a list item pushes it into the outline view and, if it can
 * be drawn, makes it the object the GL paint handler renders. Mouse drags rotate the camera and
 * the WASD keys move it, and each change invalidates the GL control so it repaints.
 */
using System;
using System.Windows.Forms;
using Tao.OpenGl;
using Tao.Platform.Windows;

namespace ZViewer
{
    class MainWindow : Form
    {
        public MainWindow()
        {
            //------------------------------------------------------------
            // set up helpers
            _uiFactory = new ui.UIFactory();

            //------------------------------------------------------------
            // create & populate UI
            _project = new ZProject();

            var tabs = new TabControl();

            var openGLTab = new TabPage("OpenGL");
            tabs.TabPages.Add(openGLTab);

            tabs.Dock = DockStyle.Fill;

            _outlineView = new ZOutlineView(_uiFactory);
            _outlineView.Dock = DockStyle.Fill;

            var outlineTab = new TabPage("Outline");
            outlineTab.Controls.Add(_outlineView);
            tabs.TabPages.Add(outlineTab);

            _treeView = new ZTreeView(_project);
            _treeView.Dock = DockStyle.Fill;

            var treeTab = new TabPage("Tree");
            treeTab.Controls.Add(_treeView);
            tabs.TabPages.Add(treeTab);

            _glControl = new SimpleOpenGlControl();
            _glControl.Dock = DockStyle.Fill;
            openGLTab.Controls.Add(_glControl);

            _glControl.Paint += handlePaintGL;

            _glControl.MouseDown += handleMouseDown;
            _glControl.MouseUp += handleMouseUp;
            _glControl.MouseMove += handleMouseMove;
            _glControl.KeyPress += handleKeyPress;

            var contentLists = createContentLists();

            var split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            Controls.Add(split);

            // The content lists are WPF elements, so an ElementHost is needed to embed them in
            // this WinForms panel.
            split.Panel1.Controls.Add(new System.Windows.Forms.Integration.ElementHost()
            {
                Child = contentLists,
                Dock = DockStyle.Fill,
            });
            split.Panel2.Controls.Add(tabs);

            //------------------------------------------------------------

            _glControl.InitializeContexts();

            loadRomFile();
            var viewerWindow = new ZActorViewer(_uiFactory);

            viewerWindow.Show();
            new ZProjectWindowTemp(_uiFactory, _project).Show();
        }

        System.Windows.UIElement createContentLists()
        {
            var panel = new System.Windows.Controls.StackPanel();
            panel.Children.Add(this.createContentList<ZFile>());
            panel.Children.Add(this.createContentList<ZScene>());
            return new System.Windows.Controls.ScrollViewer { Content = panel };
        }

        /// <summary>
        /// Wraps a list of every project item of type T in a collapsible expander headed by the
        /// type's UI label. A selection is cast to T and passed on, and handleContentSelected
        /// ignores the null that a cleared selection produces.
        /// </summary>
        System.Windows.UIElement createContentList<T>() where T : class
        {
            var listView = ZSimpleListView.create(_uiFactory, _project.getAll<T>());
            listView.SelectionChanged += delegate (object s, System.Windows.Controls.SelectionChangedEventArgs e)
            {
                handleContentSelected(listView.SelectedItem as T);
            };
            return new System.Windows.Controls.Expander()
            {
                Header = new System.Windows.Controls.TextBlock() { Text = ui.UILabel.getLabelForType<T>() },
                Content = listView,
            };
        }

        /// <summary>
        /// Asks for a ROM path, wraps the file in a physical buffer, parses it into a new module
        /// tied to the shared project and adds the module's tree node. On any dialog result other
        /// than OK, the form is closed and nothing is parsed.
        /// </summary>
        void loadRomFile()
        {
            var fileDialog = new OpenFileDialog();
            var result = fileDialog.ShowDialog(this);
            if (result != DialogResult.OK)
            {
                this.Close();
                return;
            }

            string path = fileDialog.FileName;
            var romFile = new ZPhysicalBuffer(path);

            _romModule = new ZModule(_project);
            _romModule.parse(romFile);
            _treeView.Nodes.Add(_uiFactory.createTreeNode(_romModule));
        }

        /// <summary>
        /// Moves the camera relative to the view: x strafes along the horizontal axis turned by
        /// _rotationX, and z moves along the view direction tilted by _rotationY, both scaled by
        /// _translateGain. Example: with both rotations at zero, translate(0, 1) adds 30 to
        /// _translateZ only, and translate(1, 0) subtracts 30 from _translateX.
        /// </summary>
        void translate(float x, float z)
        {
            float cosX = (float)Math.Cos(_rotationX);
            float cosY = (float)Math.Cos(_rotationY);
            float sinX = (float)Math.Sin(_rotationX);
            float sinY = (float)Math.Sin(_rotationY);

            _translateX += _translateGain * -x * cosX;
            _translateZ += _translateGain * -x * sinX;

            _translateX += _translateGain * -z * sinX * cosY;
            _translateY += _translateGain * z * sinY;
            _translateZ += _translateGain * z * cosX * cosY;

            _glControl.Invalidate();
        }

        /// <summary>
        /// Only lowercase w, a, s and d move the camera; every other character, including
        /// uppercase, is ignored.
        /// </summary>
        void handleKeyPress(object sender, KeyPressEventArgs e)
        {
            switch (e.KeyChar)
            {
                case 'w':
                    translate(0, 1);
                    break;

                case 'a':
                    translate(-1, 0);
                    break;

                case 's':
                    translate(0, -1);
                    break;

                case 'd':
                    translate(1, 0);
                    break;
            }
        }

        void handleMouseDown(object sender, MouseEventArgs e)
        {
            _mouseX = e.X;
            _mouseY = e.Y;
            _mouseDown = true;
        }

        void handleMouseUp(object sender, MouseEventArgs e)
        {
            _mouseX = e.X;
            _mouseY = e.Y;
            _mouseDown = false;
        }

        /// <summary>
        /// Rotation grows by the pixel delta since the last recorded position, so that position is
        /// updated after each handled move. With a gain of 0.025, a 40-pixel horizontal drag adds 1
        /// radian to _rotationX.
        /// </summary>
        void handleMouseMove(object sender, MouseEventArgs e)
        {
            if (!_mouseDown)
                return;

            float deltaX = e.X - _mouseX;
            float deltaY = e.Y - _mouseY;

            _rotationX += deltaX * _rotationGain;
            _rotationY += deltaY * _rotationGain;

            _glControl.Invalidate();

            _mouseX = e.X;
            _mouseY = e.Y;
        }

        /// <summary>
        /// Null selections are ignored. Content that isn't drawable updates the outline but leaves
        /// the previously drawn object on screen.
        /// </summary>
        void handleContentSelected(object content)
        {
            if (content == null)
                return;

            _outlineView.content = content;

            var drawable = content as IZDrawable;
            if (drawable != null)
            {
                _selectedDrawable = drawable;
                _glControl.Invalidate();
            }
        }

        /// <summary>
        /// Throws on any pending GL error flag, so a failure surfaces at the next check after the
        /// group of GL calls that raised it.
        /// </summary>
        void checkGL()
        {
            var error = Gl.glGetError();
            if (error != Gl.GL_NO_ERROR)
            {
                throw new Exception("GL Error!!!");
            }
        }

        /// <summary>
        /// Seconds elapsed since the form was created, as a float.
        /// </summary>
        float getTime()
        {
            return (float)(DateTime.Now - _startTime).TotalMilliseconds / 1000;
        }

        /// <summary>
        /// Each frame advances the selected object's animation by the time since the previous
        /// paint, sets up a 60-degree perspective and a camera from the rotation and translation
        /// fields, and draws the selected object. An animated selection invalidates the control
        /// again, so painting repeats continuously while it stays selected.
        /// </summary>
        void handlePaintGL(object sender, PaintEventArgs args)
        {
            // On the first paint _lastTime is zero, so dt is the whole time since construction.
            float time = getTime();
            float dt = time - _lastTime;
            _lastTime = time;

            // animate the selected object
            if (_selectedDrawable is IZAnimated)
                ((IZAnimated)_selectedDrawable).animate(dt);

            int w = _glControl.Width;
            int h = _glControl.Height;

            Gl.glViewport(0, 0, w, h);

            Gl.glClearColor(0.5f, 0.5f, 0.5f, 1.0f);
            Gl.glClearDepth(1.0);
            Gl.glClearStencil(0);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_STENCIL_BUFFER_BIT);
            checkGL();

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            // h is converted to double so that the aspect ratio is not truncated by integer
            // division.
            var aspect = w / (double)h;
            Glu.gluPerspective(60, aspect, 0.1f, 100000);
            checkGL();

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            // Rotations are stored in radians and converted to the degrees OpenGL expects. Pitch
            // (_rotationY about X) is applied before yaw, and the translation comes after both.
            Gl.glRotatef(_rotationY * 180 / (float)Math.PI, 1, 0, 0);
            Gl.glRotatef(_rotationX * 180 / (float)Math.PI, 0, 1, 0);
            Gl.glTranslatef(_translateX, _translateY, _translateZ);
            checkGL();

            Gl.glColor4f(1, 1, 1, 1);
            Gl.glDisable(Gl.GL_CULL_FACE);
            checkGL();
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            checkGL();

            checkGL();
            // One context lives as long as the control, so textures cached in it are reused across
            // frames.
            if (_selectedDrawable != null)
                _selectedDrawable.draw(_drawContext);

            if (_selectedDrawable is IZAnimated)
                _glControl.Invalidate();

            checkGL();
        }

        /// <summary>
        /// Radians of rotation per pixel of mouse drag, and distance units moved per key press.
        /// </summary>
        float _rotationGain = 0.025f;
        float _translateGain = 30;

        int _mouseX;
        int _mouseY;
        bool _mouseDown;

        float _rotationX;
        float _rotationY;

        float _translateX;
        float _translateY;
        float _translateZ;

        DateTime _startTime = DateTime.Now;
        float _lastTime;

        ui.UIFactory _uiFactory;
        ZProject _project;
        ZModule _romModule;

        ZOutlineView _outlineView;
        ZTreeView _treeView;
        SimpleOpenGlControl _glControl;
        ZDrawContext _drawContext = new ZDrawContext();
        IZDrawable _selectedDrawable;

    }
}
