// A stand-in for Xceed AvalonDock's docking manager, with only the members this program uses.
namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// One content of a pane: a tab with a title and a content object. At most one content of a
    /// pane is selected: selecting one clears the others.
    /// </summary>
    public class LayoutAnchorable : LayoutElement
    {
        private string _title;
        private string _contentId;
        private object _content;
        private bool _isVisible = true;
        private bool _isSelected;

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                OnChanged();
            }
        }

        public string ContentId
        {
            get
            {
                return _contentId;
            }
            set
            {
                _contentId = value;
                OnChanged();
            }
        }

        public object Content
        {
            get
            {
                return _content;
            }
            set
            {
                _content = value;
                OnChanged();
            }
        }

        public bool CanClose { get; set; }

        public bool CanHide { get; set; }

        public bool CanFloat { get; set; }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
                OnChanged();
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (value)
                {
                    LayoutDocumentPane pane = Parent as LayoutDocumentPane;
                    if (pane != null)
                    {
                        foreach (LayoutAnchorable other in pane.Children)
                        {
                            if (other != this)
                            {
                                other._isSelected = false;
                            }
                        }
                    }
                }
                _isSelected = value;
                OnChanged();
            }
        }
    }
}
