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
            AppendText(text + Environment.NewLine);
            ScrollToEnd();
        }
    }
}
