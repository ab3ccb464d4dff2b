// A stand-in for Xceed AvalonDock's docking manager, with only the members this program uses.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// A panel of the layout holding panes (or further panels) side by side.
    /// </summary>
    [ContentProperty("Children")]
    public class LayoutPanel : LayoutElement
    {
        private Orientation _orientation = Orientation.Horizontal;
        private readonly ObservableCollection<LayoutElement> _children = new ObservableCollection<LayoutElement>();

        public LayoutPanel()
        {
            _children.CollectionChanged += OnChildrenChanged;
        }

        public Orientation Orientation
        {
            get
            {
                return _orientation;
            }
            set
            {
                _orientation = value;
                OnChanged();
            }
        }

        public ObservableCollection<LayoutElement> Children
        {
            get
            {
                return _children;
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
