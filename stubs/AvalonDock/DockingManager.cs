// A stand-in for Xceed AvalonDock's docking manager, with only the members this program uses.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// Shows the visible contents of the first document pane of its Layout as the tabs of a
    /// TabControl (header: Title, content: Content). The tabs follow the layout: they are rebuilt
    /// when contents are added, removed, shown or hidden, and the selected tab follows
    /// LayoutAnchorable.IsSelected both ways.
    /// </summary>
    [ContentProperty("Layout")]
    public class DockingManager : ContentControl
    {
        private readonly TabControl _tabs;
        private LayoutRoot _layout;
        private bool _refreshing;

        public DockingManager()
        {
            _tabs = new TabControl();
            _tabs.SelectionChanged += Tabs_SelectionChanged;
            Content = _tabs;
        }

        public LayoutRoot Layout
        {
            get
            {
                return _layout;
            }
            set
            {
                if (_layout != null)
                {
                    _layout.Updated -= Layout_Updated;
                }
                _layout = value;
                if (_layout != null)
                {
                    _layout.Updated += Layout_Updated;
                }
                Refresh();
            }
        }

        private void Layout_Updated(object sender, System.EventArgs e)
        {
            Refresh();
        }

        private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from lists inside the tabs: only the tab strip's own counts.
            if (_refreshing || e.OriginalSource != _tabs)
            {
                return;
            }
            TabItem tab = _tabs.SelectedItem as TabItem;
            if (tab != null)
            {
                ((LayoutAnchorable)tab.Tag).IsSelected = true;
            }
        }

        private void Refresh()
        {
            if (_refreshing)
            {
                return;
            }
            _refreshing = true;
            try
            {
                List<LayoutAnchorable> visible = new List<LayoutAnchorable>();
                LayoutDocumentPane pane = _layout == null ? null : _layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
                if (pane != null)
                {
                    visible.AddRange(pane.Children.Where(a => a.IsVisible));
                }

                if (!IsShowing(visible))
                {
                    // A content can have one parent only: the old tabs let go of theirs first.
                    foreach (TabItem old in _tabs.Items)
                    {
                        old.Content = null;
                    }
                    _tabs.Items.Clear();
                    foreach (LayoutAnchorable a in visible)
                    {
                        _tabs.Items.Add(new TabItem() { Tag = a, Content = a.Content });
                    }
                }

                TabItem selected = null;
                foreach (TabItem tab in _tabs.Items)
                {
                    LayoutAnchorable a = (LayoutAnchorable)tab.Tag;
                    TextBlock header = tab.Header as TextBlock;
                    if (header == null)
                    {
                        // A TextBlock, not a string, so an underscore in a title is not taken as an access key.
                        header = new TextBlock();
                        tab.Header = header;
                    }
                    header.Text = a.Title;
                    if (a.IsSelected)
                    {
                        selected = tab;
                    }
                }
                if (selected == null && _tabs.Items.Count > 0)
                {
                    selected = (TabItem)_tabs.Items[0];
                    ((LayoutAnchorable)selected.Tag).IsSelected = true;
                }
                _tabs.SelectedItem = selected;
            }
            finally
            {
                _refreshing = false;
            }
        }

        /// <summary>
        /// True when the tabs already show exactly these contents in this order.
        /// </summary>
        private bool IsShowing(List<LayoutAnchorable> visible)
        {
            if (visible.Count != _tabs.Items.Count)
            {
                return false;
            }
            for (int i = 0; i < visible.Count; i++)
            {
                TabItem tab = (TabItem)_tabs.Items[i];
                if (tab.Tag != visible[i] || tab.Content != visible[i].Content)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
