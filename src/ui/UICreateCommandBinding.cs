/*
 * Defines an attached property that binds a UICommand to a WPF element. Setting it replaces the
 * element's command bindings with one built from the command's routed command and its execute and
 * can-execute handlers, and then asks WPF to re-check command state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZViewer.ui
{
    public static class UICreateCommandBinding
    {
        public static UICommand GetCommand(DependencyObject sender)
        {
            return (UICommand)sender.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject sender, UICommand command)
        {
            sender.SetValue(CommandProperty, command);
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(UICommand), typeof(UICreateCommandBinding), new PropertyMetadata(handleCommandChanged));

        static void handleCommandChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var ui = (UIElement)dependencyObject;
            // Clearing first means the element holds only the binding for the current value and
            // none when the value is null; any other command bindings on the element are removed
            // as well.
            ui.CommandBindings.Clear();
            var command = e.NewValue as UICommand;
            if(command != null)
            {
                ui.CommandBindings.Add(new CommandBinding(command.command, command.execute, command.isEnabled));
            }
            // Forces WPF to re-query can-execute so that controls update their enabled state right
            // away.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
