/*
 * Builds the project window. If its XAML fails to load, it writes the exception chain to a dump
 * file and shows a message box instead of letting construction fail.
 */
using System;

namespace ZViewer
{
  public partial class ZProjectWindow : System.Windows.Window
  {
    public ZProjectWindow()
    {
      try
      {
        InitializeComponent();
      }
      catch (Exception exception)
      {
        // dump.txt is created in the working directory, and each inner exception is appended in
        // turn.
        System.IO.TextWriter tw = new System.IO.StreamWriter("./dump.txt");
        tw.WriteLine("ZViewer Exception:");
        tw.WriteLine("{0}", exception.Message);
        tw.WriteLine();
        tw.WriteLine("{0}", exception.StackTrace);

        while (exception.InnerException != null)
        {
          exception = exception.InnerException;

          tw.WriteLine("\nInner Exception:");
          tw.WriteLine("{0}", exception.Message);
          tw.WriteLine();
          tw.WriteLine("{0}", exception.StackTrace);
        }

        tw.Close();
        // By this point exception refers to the innermost exception, so the message box shows that
        // message.
        System.Windows.MessageBox.Show(string.Format(
          "ZViewer failed with exception:\n{0}", exception.Message));
      }
    }

    void handleCodeCruncherClick(object sender, System.Windows.RoutedEventArgs e)
    {
      new ZCodeCruncherWindow(((ZProjectUI)DataContext).project);
    }
  }
}
