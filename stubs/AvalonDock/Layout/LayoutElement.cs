// A stand-in for Xceed AvalonDock's docking manager, with only the members this program uses.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// Base of every layout element: its parent and the elements below it. Any change of an
    /// element is reported by the LayoutRoot above it (LayoutRoot.Updated).
    /// </summary>
    public abstract class LayoutElement
    {
        private static readonly LayoutElement[] NOCHILDREN = new LayoutElement[0];

        public LayoutElement Parent { get; internal set; }

        /// <summary>
        /// The LayoutRoot at the top of this element's tree, or null while it is not in one.
        /// </summary>
        public LayoutRoot Root
        {
            get
            {
                LayoutElement e = this;
                while (e.Parent != null)
                {
                    e = e.Parent;
                }
                return e as LayoutRoot;
            }
        }

        /// <summary>
        /// The layout elements directly below this one.
        /// </summary>
        protected virtual IEnumerable<LayoutElement> ChildElements
        {
            get
            {
                return NOCHILDREN;
            }
        }

        /// <summary>
        /// Every layout element below this one, depth first.
        /// </summary>
        public IEnumerable<LayoutElement> Descendents()
        {
            foreach (LayoutElement child in ChildElements)
            {
                yield return child;
                foreach (LayoutElement d in child.Descendents())
                {
                    yield return d;
                }
            }
        }

        protected void OnChanged()
        {
            LayoutRoot root = Root;
            if (root != null)
            {
                root.RaiseUpdated();
            }
        }

        /// <summary>
        /// Handler for a children collection: elements added get this one as Parent, elements
        /// removed lose it.
        /// </summary>
        protected void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetParent(e.OldItems, null);
            SetParent(e.NewItems, this);
            OnChanged();
        }

        private void SetParent(IList items, LayoutElement parent)
        {
            if (items == null)
            {
                return;
            }
            foreach (object item in items)
            {
                LayoutElement element = item as LayoutElement;
                if (element != null && (parent != null || element.Parent == this))
                {
                    element.Parent = parent;
                }
            }
        }
    }
}
