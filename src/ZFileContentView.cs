/*
 * Opens a window that shows a ZFile's outline content inside a scroll viewer. The factory class is
 * registered for ZFile arguments so the UI factory can create this view.
 */
using System.Windows;
using System.Windows.Controls;
using ZViewer.ui;

namespace ZViewer
{
	public class ZFileContentView : ZContentViewUI
	{
		private ZFile _file;
		
		public ZFileContentView(UIFactory factory, ZFile file)
		{
			_file = file;

			var contentViewer = ZOutlineViewMethods.createOutlineContent(factory, _file);
			UIElement fileViewer = contentViewer.content.forced;
			var scrollViewer = new ScrollViewer();
			scrollViewer.Content = fileViewer;
			Content = scrollViewer;
			
			Title = file.name;
			// The window is shown from the constructor, so creating the view opens it.
			Show();
		}
	}

	[UIFactory(arg = typeof(ZFile), res = typeof(IZContentViewFactory))]
	public class ZFileContentViewFactory : IZContentViewFactory
	{
		ZContentViewUI IZContentViewFactory.createViewUI(UIFactory factory, ZProject project, object content)
		{
			// The cast throws if the content is not a ZFile.
			return new ZFileContentView(factory, (ZFile)content);
		}
	}
}
