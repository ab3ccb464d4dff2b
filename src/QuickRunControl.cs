using System;
using System.Windows;
using System.Windows.Controls;

namespace BrimeLor
{
    /// <summary>
    /// A quick-run tab: one button per procedure of the driver (its PROC_ methods), named after
    /// it with its description as tooltip; a click runs it.
    /// </summary>
    public class QuickRunControl : UserControl
    {
        private readonly TextBlock _status = new TextBlock();

        public QuickRunControl(QuickRun quickRun)
        {
            WrapPanel buttons = new WrapPanel();
            foreach (QuickRun.Info info in quickRun.Get())
            {
                Button button = new Button();
                // A TextBlock, so the underscores of a name are shown and not taken as access keys.
                button.Content = new TextBlock() { Text = info.Name };
                button.ToolTip = info.Description;
                button.Tag = info;
                button.Margin = new Thickness(4);
                button.Padding = new Thickness(8, 2, 8, 2);
                button.Click += Button_Click;
                buttons.Children.Add(button);
            }
            _status.Margin = new Thickness(4);

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(_status, Dock.Bottom);
            panel.Children.Add(_status);
            panel.Children.Add(new ScrollViewer() { Content = buttons, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = panel;
        }

        public string Title
        {
            get
            {
                return "Quick Run";
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            QuickRun.Info info = (QuickRun.Info)((Button)sender).Tag;
            try
            {
                info.Proc();
                _status.Text = info.Name + " done";
            }
            catch (Exception ex)
            {
                _status.Text = info.Name + " failed: " + ex.Message;
            }
        }
    }
}
