using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;

namespace BrimeLor.ServiceFunctions
{
    /// <summary>
    /// Manages the tabs of the main window's document pane: the start tab, and the temporary tabs
    /// a connected board opens (kept in its BoardCfg.TmpTabs and removed when it disconnects).
    /// </summary>
    public class AvalonTools
    {
        private readonly LayoutDocumentPane _pane;
        private LayoutAnchorable _startTab;

        public AvalonTools(DockingManager manager, LayoutDocumentPane pane)
        {
            _pane = pane;
        }

        /// <summary>
        /// The tab shown while no other tab is open.
        /// </summary>
        public void SetStartTab(LayoutAnchorable tab)
        {
            _startTab = tab;
        }

        /// <summary>
        /// Adds a tab for content, titled "title format" and with ContentId "displayId format"
        /// ("Sensor 2 range": the sensor digit sits at index 7), and selects it. The content gets
        /// the format and is returned when it takes records; otherwise null is returned.
        /// </summary>
        public ISensorDataReciver AddTempTab(BoardCfg cfg, object content, string title, SensorDataFormat format, ILogger log)
        {
            LayoutAnchorable tab = new LayoutAnchorable()
            {
                Title = title + " " + format.Name,
                ContentId = cfg.displayId + " " + format.Name,
                Content = content,
                CanClose = false,
                CanHide = false,
                CanFloat = false
            };
            _pane.Children.Add(tab);
            cfg.TmpTabs.Add(tab);
            log.WriteLine("Tab '" + tab.Title + "' opened");

            ISensorDataReciver receiver = content as ISensorDataReciver;
            if (receiver != null)
            {
                receiver.SetFormat(format);
            }
            LoadCurrentLayout();
            return receiver;
        }

        /// <summary>
        /// Removes the board's temporary tabs from the pane and clears its list.
        /// </summary>
        public void RemoveTempTabs(BoardCfg cfg)
        {
            foreach (object o in cfg.TmpTabs)
            {
                LayoutAnchorable tab = o as LayoutAnchorable;
                if (tab != null)
                {
                    _pane.Children.Remove(tab);
                }
            }
            cfg.TmpTabs.Clear();
            LoadCurrentLayout();
        }

        /// <summary>
        /// Selects the newest open tab. The start tab is shown, and selected, only while no other
        /// tab is open.
        /// </summary>
        public void LoadCurrentLayout()
        {
            LayoutAnchorable newest = null;
            foreach (LayoutAnchorable tab in _pane.Children)
            {
                if (tab != _startTab && tab.IsVisible)
                {
                    newest = tab;
                }
            }
            if (_startTab != null)
            {
                _startTab.IsVisible = newest == null;
                if (newest == null)
                {
                    _startTab.IsSelected = true;
                }
            }
            if (newest != null)
            {
                newest.IsSelected = true;
            }
        }

        /// <summary>
        /// ContentId of the selected tab, or an empty string when none is shown.
        /// </summary>
        public string GetCurrentContentId()
        {
            LayoutAnchorable tab = _pane.SelectedContent;
            if (tab == null || !tab.IsVisible || tab.ContentId == null)
            {
                return string.Empty;
            }
            return tab.ContentId;
        }
    }
}
