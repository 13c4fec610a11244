/*
 * Contracts for content that parses itself from a ZReadContext, with zero, one or two extra
 * arguments, plus naming, view creation, tree node expansion, drawing and animation.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZViewer
{
    public interface IZContent
    {
        void parse(ZReadContext reader);
    }

    public interface IZHasName
    {
        string name { get; }
    }

    public interface IZContentViewFactory
    {
        ZContentViewUI createViewUI(ZViewer.ui.UIFactory factory, ZProject project, object content);
    }

    /// <summary>
    /// The generic variants do not inherit IZContent, so a type can implement any mix of them.
    /// </summary>
    public interface IZContent<A1>
    {
        void parse(ZReadContext reader, A1 arg1);
    }

    public interface IZContent<A1, A2>
    {
        void parse(ZReadContext reader, A1 arg1, A2 arg2);
    }

    public interface IZTreeNodeMediator
    {
        ZNode node { get; }

        void handleNodeExpanded();

        void handleNodeCollapsed();
    }

    public interface IZDrawable
    {
        void draw(ZDrawContext context);
    }

    public interface IZAnimated
    {
        void animate(float deltaTime);
    }
}
