/*
 * Builds the WPF outline tree shown inside a Windows Forms panel. Setting ZOutlineView.content
 * asks the UIFactory for the ZOutlineContentFactory component matching that object and wraps the
 * header and body it returns in a collapsed Expander. That Expander is hosted in a ScrollViewer
 * through an ElementHost. Bodies are built only on first expansion, and typed factories cast the
 * object to their parameter type.
 */
using System.Windows.Forms;
using Tao.OpenGl;
using ZViewer.ui;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace ZViewer
{
//------------------------------------------------------------------------------

/// ZOutlineView ------------------------------------------------------------

public static class ZOutlineViewMethods
{
    public static ZOutlineContent createOutlineContent(this UIFactory factory, object arg)
    {
        ZOutlineContentFactory component =
            factory.findComponentForObject<ZOutlineContentFactory>(arg);
        return component.createContentBase(arg);
    }

    public static UIElement createOutlineView(this UIFactory factory, object arg)
    {
        ZOutlineContent content = createOutlineContent(factory, arg);
        return createOutlineExpander(factory, content);
    }

    public static UIElement createOutlineExpander(this UIFactory factory, ZOutlineContent content)
    {
        // Content with no body is shown as its bare header, with no expander.
        if (content.content == null) { return content.header; }
        Expander expander = new Expander();
        expander.IsExpanded = false;
        expander.Header = content.header;
        expander.Content = null; // lazy
        // Builds the body only on first expansion and then reuses the same element on every later
        // expansion.
        expander.Expanded += ((s, e) =>
        {
            if (expander.Content == null) { expander.Content = content.content.forced; }
        });
        return expander;
    }
}

public class ZOutlineView : System.Windows.Forms.Panel
{
    private UIFactory _factory;
    private object _content;
    private ElementHost _elementHost;

    public ZOutlineView(UIFactory factory)
    {
        _factory = factory;
        _elementHost = new ElementHost();
        _elementHost.Dock = DockStyle.Fill;
        // The ElementHost fills the panel and lets these WinForms controls display WPF elements.
        Controls.Add(_elementHost);
    }

    public object content
    {
        get { return _content; }
        set
        {
            _content = value;
            handleContentChanged();
        }
    }

    private void handleContentChanged()
    {
        // Clears the old view first, so assigning null leaves the panel empty.
        _elementHost.Child = null;
        if (_content != null)
        {
            UIElement view = _factory.createOutlineView(_content);
            ScrollViewer scroll = new ScrollViewer();
            scroll.Content = view;
            _elementHost.Child = scroll;
        }
    }
}

/// ZOutlineContentFactory ------------------------------------------------

public abstract class ZOutlineContentFactory : UIComponent
{
    public abstract ZOutlineContent createContentBase(object arg);

    protected static UIElement addBorder(UIElement child)
    {
        // Gives a rounded dark-gray outline over a silver-to-light-gray vertical gradient. The
        // 20-unit left margin indents nested content under its parent.
        return
            new Border()
            {
                CornerRadius = new CornerRadius(5),
                Child = child,
                BorderBrush = new SolidColorBrush(Colors.DarkGray),
                BorderThickness = new Thickness(1),
                Background = new LinearGradientBrush(
                    Colors.Silver, Colors.LightGray, new System.Windows.Point(0, 0), new System.Windows.Point(0, 1)),
                Margin = new Thickness(20, 0, 0, 0)
            };
    }
}

public abstract class ZOutlineContentFactory<T> : ZOutlineContentFactory
{
    public abstract ZOutlineContent createContent(T arg);
    /// <summary>
    /// Casts the untyped argument to T, so an argument of another type makes the cast throw.
    /// </summary>
    public override ZOutlineContent createContentBase(object arg) { return createContent((T)arg); }
}

//------------------------------------------------------------------------------
}
