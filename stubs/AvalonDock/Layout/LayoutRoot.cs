// A stand-in for Xceed AvalonDock's docking manager, with only the members this program uses.
using System;
using System.Collections.Generic;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// Top of a layout: holds the root panel and reports every change below it through Updated.
    /// </summary>
    [ContentProperty("RootPanel")]
    public class LayoutRoot : LayoutElement
    {
        private LayoutPanel _rootPanel;

        /// <summary>
        /// Raised after any element of this layout changes.
        /// </summary>
        public event EventHandler Updated;

        public LayoutPanel RootPanel
        {
            get
            {
                return _rootPanel;
            }
            set
            {
                if (_rootPanel != null && _rootPanel.Parent == this)
                {
                    _rootPanel.Parent = null;
                }
                _rootPanel = value;
                if (_rootPanel != null)
                {
                    _rootPanel.Parent = this;
                }
                OnChanged();
            }
        }

        protected override IEnumerable<LayoutElement> ChildElements
        {
            get
            {
                if (_rootPanel != null)
                {
                    yield return _rootPanel;
                }
            }
        }

        internal void RaiseUpdated()
        {
            EventHandler handler = Updated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
