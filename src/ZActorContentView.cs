/*
 * Provides the WPF content view for composite actors. A factory registered for ZCompositeActor
 * wraps the actor in a ZActorUI model and builds a view bound to that model, and a converter lets
 * bindings show and edit integers as hexadecimal text.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ZViewer
{
    /// <summary>
    /// Interaction logic for ZActorContentView.xaml
    /// </summary>
    public partial class ZActorContentView : ZContentViewUI
    {
        ZActorUI _uiModel;

        public ZActorContentView(ZActorUI uiModel)
        {
            _uiModel = uiModel;
            this.DataContext = _uiModel;
            InitializeComponent();
            this.Show();
        }
    }


    /// <summary>
    /// UIFactory creates this class at startup and maps it under ZCompositeActor, so createViewUI
    /// is reached through findComponentForObject for actor content.
    /// </summary>
    [ui.UIFactory(arg = typeof(ZCompositeActor), res = typeof(IZContentViewFactory))]
    public class ActorContentViewFactory : IZContentViewFactory
    {
        ZContentViewUI IZContentViewFactory.createViewUI(ui.UIFactory factory, ZProject project, object content)
        {
            // Lookup walks base types, so subclasses of ZCompositeActor also arrive here and pass
            // the cast.
            var actorUI = new ZActorUI(factory, project, (ZCompositeActor)content);
            return new ZActorContentView(actorUI);
        }
    }

    /// <summary>
    /// Formats integers as lowercase hex with no prefix, so 255 becomes "ff", and parses text back
    /// the same way; ConvertBack throws on text that isn't hex.
    /// </summary>
    internal class HexValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return String.Format("{0:x}", (int)value);
        }

        public object ConvertBack(
            object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return int.Parse((string)value, System.Globalization.NumberStyles.HexNumber);
        }
    }
 

}
