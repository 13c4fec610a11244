/*
 * Pairs a WPF RoutedCommand, created fresh for each instance, with execute and can-execute
 * handlers; the generic subclass forwards execution to a typed delegate.
 */
namespace ZViewer.ui
{
  public delegate void UIExecuteCommand<T>(T sender);

  public abstract class UICommand
  {
    public abstract void execute(
      object sender, 
      System.Windows.Input.ExecutedRoutedEventArgs e);

    public System.Windows.Input.RoutedCommand command { get { return _command; } }
    public virtual void isEnabled(
      object sender, 
      System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
      // Always enabled, and marks the query as handled.
      e.CanExecute = true;
      e.Handled = true;
    }

    private System.Windows.Input.RoutedCommand _command = new System.Windows.Input.RoutedCommand();
  }

  public class UICommand<T> : UICommand
  {
    public UICommand(UIExecuteCommand<T> execute)
    {
      _execute = execute;
    }

    public override void execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      // Senders that are not a T, including null, are ignored without error.
      if (sender is T)
      {
        _execute((T)sender);
      }
    }

    UIExecuteCommand<T> _execute;
  }
}
