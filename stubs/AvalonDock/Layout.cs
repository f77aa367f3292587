// Stand-in for AvalonDock's layout model (Xceed.Wpf.AvalonDock.Layout, not served): the tree of panels,
// panes, anchor groups and anchorables (the docked contents) a DockingManager shows.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public interface ILayoutElement
    {
        ILayoutContainer Parent { get; }
        LayoutRoot Root { get; }
    }

    public interface ILayoutContainer : ILayoutElement
    {
        IEnumerable<ILayoutElement> Children { get; }
        int ChildrenCount { get; }
        void RemoveChild(ILayoutElement element);
    }

    [Flags]
    public enum AnchorableShowStrategy : byte
    {
        Most = 0x0001,
        Left = 0x0002,
        Right = 0x0004,
        Top = 0x0010,
        Bottom = 0x0020,
    }

    public abstract class LayoutElement : DependencyObject, ILayoutElement
    {
        private ILayoutContainer m_parent;

        public ILayoutContainer Parent
        {
            get { return m_parent; }
            set
            {
                if (m_parent != null && value != m_parent)
                {
                    m_parent.RemoveChild(this);
                }
                m_parent = value;
            }
        }

        public virtual LayoutRoot Root
        {
            get { return m_parent == null ? null : m_parent.Root; }
        }
    }

    /// <summary>
    /// An element holding children of type T; an element added to one leaves its former container.
    /// </summary>
    public abstract class LayoutGroup<T> : LayoutElement, ILayoutContainer where T : class, ILayoutElement
    {
        protected LayoutGroup()
        {
            Children = new ObservableCollection<T>();
            Children.CollectionChanged += OnChildrenChanged;
        }

        public ObservableCollection<T> Children { get; private set; }

        IEnumerable<ILayoutElement> ILayoutContainer.Children
        {
            get { return Children; }
        }

        public int ChildrenCount
        {
            get { return Children.Count; }
        }

        public void RemoveChild(ILayoutElement element)
        {
            Children.Remove((T)element);
        }

        public void RemoveChildAt(int index)
        {
            Children.RemoveAt(index);
        }

        /// <summary>
        /// Only additions are handled here, so a removed child keeps its Parent in this stub;
        /// AvalonDock's layout groups set the Parent of a removed child back to null.
        /// </summary>
        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null)
            {
                return;
            }
            foreach (T child in e.NewItems)
            {
                var element = child as LayoutElement;
                if (Children.Count(c => c == child) > 1)
                {
                    // Added again to the container it is in: the first of its two entries goes.
                    Children.Remove(child);
                }
                else if (element != null)
                {
                    element.Parent = this;
                }
            }
        }
    }

    [ContentProperty("Children")]
    public class LayoutPanel : LayoutGroup<ILayoutElement>
    {
        public Orientation Orientation { get; set; }
    }

    [ContentProperty("Children")]
    [RuntimeNameProperty("Name")]
    public class LayoutAnchorablePane : LayoutGroup<LayoutAnchorable>
    {
        public string Name { get; set; }
        public GridLength DockWidth { get; set; }
        public GridLength DockHeight { get; set; }
    }

    [ContentProperty("Children")]
    public class LayoutAnchorGroup : LayoutGroup<LayoutAnchorable>
    {
    }

    [ContentProperty("Children")]
    public class LayoutAnchorSide : LayoutGroup<LayoutAnchorGroup>
    {
    }

    [ContentProperty("RootPanel")]
    public class LayoutRoot : LayoutElement, ILayoutContainer
    {
        private LayoutPanel m_rootPanel;

        public LayoutRoot()
        {
            RootPanel = new LayoutPanel();
            RightSide = new LayoutAnchorSide();
            RightSide.Parent = this;
            Hidden = new ObservableCollection<LayoutAnchorable>();
        }

        public DockingManager Manager { get; internal set; }

        public LayoutPanel RootPanel
        {
            get { return m_rootPanel; }
            set
            {
                m_rootPanel = value;
                m_rootPanel.Parent = this;
            }
        }

        public LayoutAnchorSide RightSide { get; private set; }

        /// <summary>
        /// The anchorables that were hidden (closed) and can be shown again.
        /// </summary>
        public ObservableCollection<LayoutAnchorable> Hidden { get; private set; }

        public override LayoutRoot Root
        {
            get { return this; }
        }

        /// <summary>
        /// Only the root panel and the right side are listed in this stub; AvalonDock's root also
        /// holds left, top and bottom sides, floating windows and hidden anchorables, and counts
        /// them all.
        /// </summary>
        public IEnumerable<ILayoutElement> Children
        {
            get { return new ILayoutElement[] { RootPanel, RightSide }; }
        }

        public int ChildrenCount
        {
            get { return 2; }
        }

        /// <summary>
        /// This empty body takes nothing out in this stub; AvalonDock's LayoutRoot removes the
        /// element from whichever slot or collection holds it.
        /// </summary>
        public void RemoveChild(ILayoutElement element)
        {
        }
    }

    public abstract class LayoutContent : LayoutElement
    {
        public string Title { get; set; }
        public string ContentId { get; set; }
        public object Content { get; set; }
        public bool IsSelected { get; set; }
        public bool IsActive { get; set; }
        public bool CanFloat { get; set; }
        public bool IsFloating { get; private set; }

        /// <summary>
        /// Shows the content in a window of its own.
        /// </summary>
        public void Float()
        {
            LayoutRoot root = Root;
            if (root == null || root.Manager == null || IsFloating)
            {
                return;
            }
            IsFloating = true;
            root.Manager.Float((LayoutAnchorable)this);
        }
    }

    public class LayoutAnchorable : LayoutContent
    {
        private bool m_isVisible = true;

        public bool IsVisible
        {
            get { return m_isVisible; }
            set
            {
                if (value)
                {
                    Show();
                }
                else
                {
                    Hide();
                }
            }
        }

        /// <summary>
        /// Docks the anchorable into the first pane the strategy names (else the first pane).
        /// </summary>
        public void AddToLayout(DockingManager manager, AnchorableShowStrategy strategy)
        {
            var panes = manager.Layout.Descendents().OfType<LayoutAnchorablePane>().ToList();
            LayoutAnchorablePane pane = null;
            foreach (var side in new[] { AnchorableShowStrategy.Left, AnchorableShowStrategy.Right, AnchorableShowStrategy.Top, AnchorableShowStrategy.Bottom })
            {
                if (pane == null && (strategy & side) == side)
                {
                    pane = panes.FirstOrDefault(p => p.Name != null && p.Name.StartsWith(side.ToString()));
                }
            }
            pane = pane ?? panes.FirstOrDefault();
            if (pane == null)
            {
                pane = new LayoutAnchorablePane();
                manager.Layout.RootPanel.Children.Add(pane);
            }
            pane.Children.Add(this);
        }

        /// <summary>
        /// This stub only takes the anchorable off Hidden; AvalonDock's Show also puts a hidden
        /// anchorable back into the container it was hidden from.
        /// </summary>
        public void Show()
        {
            m_isVisible = true;
            LayoutRoot root = Root;
            if (root != null)
            {
                root.Hidden.Remove(this);
            }
        }

        /// <summary>
        /// In this stub the anchorable stays in its pane and only joins Hidden; AvalonDock's Hide
        /// moves it out of its pane into the root's Hidden collection.
        /// </summary>
        public void Hide()
        {
            LayoutRoot root = Root;
            m_isVisible = false;
            if (root != null && !root.Hidden.Contains(this))
            {
                root.Hidden.Add(this);
            }
        }
    }

    public static class LayoutExtensions
    {
        /// <summary>
        /// Every element below the given one, depth first.
        /// </summary>
        public static IEnumerable<ILayoutElement> Descendents(this ILayoutElement element)
        {
            var container = element as ILayoutContainer;
            if (container == null)
            {
                yield break;
            }
            foreach (ILayoutElement child in container.Children.ToList())
            {
                yield return child;
                foreach (ILayoutElement descendent in child.Descendents())
                {
                    yield return descendent;
                }
            }
        }
    }
}
