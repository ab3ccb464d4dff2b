// A stand-in for Xceed AvalonDock's docking manager, with only the members this program uses.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// A pane of tabbed contents; the DockingManager shows its visible contents as tabs.
    /// </summary>
    [ContentProperty("Children")]
    public class LayoutDocumentPane : LayoutElement
    {
        private readonly ObservableCollection<LayoutAnchorable> _children = new ObservableCollection<LayoutAnchorable>();

        public LayoutDocumentPane()
        {
            _children.CollectionChanged += OnChildrenChanged;
        }

        public ObservableCollection<LayoutAnchorable> Children
        {
            get
            {
                return _children;
            }
        }

        /// <summary>
        /// The content whose IsSelected is set, or null.
        /// </summary>
        public LayoutAnchorable SelectedContent
        {
            get
            {
                foreach (LayoutAnchorable a in _children)
                {
                    if (a.IsSelected)
                    {
                        return a;
                    }
                }
                return null;
            }
        }

        protected override IEnumerable<LayoutElement> ChildElements
        {
            get
            {
                return _children;
            }
        }
    }
}
