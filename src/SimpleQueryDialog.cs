/*
 * Shows a one-line text box with an OK button and closes with OK only once the text parses as a
 * hexadecimal integer, which the caller then reads from result.
 */
using System;
using System.Windows.Forms;

namespace ZViewer
{
    public class SimpleQueryDialog : Form
    {
        public SimpleQueryDialog()
        {
            _textBox = new TextBox();
            _textBox.Dock = DockStyle.Top;
            var button = new Button();
            button.Text = "OK";
            button.Dock = DockStyle.Bottom;

            // Enter triggers this button, so keyboard submission goes through the same hex check.
            AcceptButton = button;

            button.Click += delegate(object s, EventArgs e)
                    {
                        // Non-hex or empty input is rejected, and the dialog stays open.
                        if (!int.TryParse(_textBox.Text, System.Globalization.NumberStyles.HexNumber, null, out _result))
                            return;
                        DialogResult = DialogResult.OK;
                    };

            Controls.Add(_textBox);
            Controls.Add(button);
        }

        /// <summary>
        /// Holds the last parse attempt; TryParse sets it to zero when the text does not parse.
        /// </summary>
        public int result { get { return _result; } }

        TextBox _textBox;
        int _result;
    }
}
