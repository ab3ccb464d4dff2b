using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrimeLor
{
    /// <summary>
    /// Read-only, scrolling, multi-line text box the loggers append lines to. AppendLine may be
    /// called from any thread: off the UI thread the line is queued to the UI thread.
    /// </summary>
    public class ConsoleTextBox : TextBox
    {
        /// <summary>
        /// When the text grows past this many characters, its older half is dropped.
        /// </summary>
        private const int MAXCHARS = 200000;

        public ConsoleTextBox()
        {
            IsReadOnly = true;
            AcceptsReturn = true;
            TextWrapping = TextWrapping.NoWrap;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            FontFamily = new FontFamily("Consolas");
        }

        public void AppendLine(string text)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<string>(AppendLine), text);
                return;
            }
            if (Text.Length > MAXCHARS)
            {
                int cut = Text.IndexOf('\n', Text.Length - MAXCHARS / 2);
                Text = cut < 0 ? string.Empty : Text.Substring(cut + 1);
            }
            AppendText(text + Environment.NewLine);
            ScrollToEnd();
        }
    }
}
