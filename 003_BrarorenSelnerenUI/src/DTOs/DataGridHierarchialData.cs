/*
 * Flattens a tree of DataGridHierarchialDataModel nodes into one observable list, so a flat data
 * grid can show it as an expandable hierarchy. Each node holds its children and a DataManager
 * reference to the shared DataGridHierarchialData. Toggling IsExpanded or IsVisible on a node
 * inserts or removes its children in that list, directly after the node, and passes the change
 * down the subtree. Initialize rebuilds the whole list from RawData in depth-first order and takes
 * only visible nodes. TotalDevices, TotalIssues and CommissionedDevices are summed up from the
 * leaves, so only a leaf's stored number is ever read.
 */
using System.Collections.Generic;
using System.Linq;
using App = System.Windows.Application;

namespace Braroren.Selneren.UI.DTOs
{
    public class DataGridHierarchialDataModel : Helpers.NotifyPropertyChanged
    {
        public DataGridHierarchialDataModel Parent { get; set; }

        #region Properties

        public DataGridHierarchialData DataManager { get; set; }

        /// <summary>
        /// Sets Parent before adding the child. Level is read from that link, and it must be in
        /// place before the child's Level is first read, because Level is cached.
        /// </summary>
        public void AddChild(DataGridHierarchialDataModel t)
        {
            t.Parent = this;
            Children.Add(t);
        }

        private int _level = -1;
        public int Level
        {
            get
            {
                if (_level == -1)
                {
                    // Computed once from the parent chain and then cached: a root gives 0, its
                    // child 1, a grandchild 2. A later change of Parent leaves the cached value as
                    // it was.
                    _level = (Parent != null) ? Parent.Level + 1 : 0;
                }
                return _level;
            }
        }

        private bool _expanded = false;
        /// <summary>
        /// Gets or sets a value indicating whether [expanded].
        /// </summary>
        /// <value><c>true</c> if [expanded]; otherwise, <c>false</c>.</value>
        public bool IsExpanded
        {
            get
            {
                return _expanded;
            }
            set
            {
                if (_expanded != value)
                {
                    _expanded = value;

                    // The field is updated before Expand or Collapse runs. DataManager must
                    // already be set here, or the call throws a NullReferenceException.
                    if (_expanded)
                        Expand();
                    else
                        Collapse();

                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        private bool _isProjectName;
        public bool IsProjectName
        {
            get { return _isProjectName; }
            set
            {
                _isProjectName = value;
                OnPropertyChanged(nameof(IsProjectName));
            }
        }

        private bool _visible = false;
        public bool IsVisible
        {
            get
            {
                return _visible;
            }
            set
            {
                if (_visible != value)
                {
                    _visible = value;

                    // Showing or hiding a node touches its children's rows only when the node is
                    // expanded. A collapsed node therefore keeps its children out of the list
                    // while it moves in and out of view.
                    if (_visible)
                        ShowChildren();
                    else
                        HideChildren();
                }
            }
        }

        public bool HasNoDevices
        {
            get { return TotalDevices == 0; }
        }

        private bool _isDeviceLinked;
        public bool IsDeviceLinked
        {
            get
            {
                // A node with children never reports as linked, whatever flag was stored.
                return _isDeviceLinked && !HasChildren;
            }
            set
            {
                _isDeviceLinked = value;
                OnPropertyChanged(nameof(IsDeviceLinked));
            }
        }
        
        int _totalDevices;
        public int TotalDevices
        {
            get
            {
                // A parent ignores its own stored value and returns the sum over its children,
                // recursing down to the leaves; for example, children with 3 and 2 devices give 5.
                if (HasChildren)
                {
                    return Children.Sum(c => c.TotalDevices);
                }
                else
                {
                    return _totalDevices;
                }
            }
            set
            {
                _totalDevices = value;
                OnPropertyChanged(nameof(TotalDevices));
            }
        }

        public bool HasIssues
        {
            get
            {
                return TotalIssues != 0;
            }
        }

        int _totalIssues;
        public int TotalIssues
        {
            get
            {
                if (HasChildren)
                {
                    return Children.Sum(c => c.TotalIssues);
                }
                else
                {
                    return _totalIssues;
                }
            }
            set
            {
                _totalIssues = value;
                OnPropertyChanged(nameof(TotalIssues));
            }
        }

        public bool AreAllDevicesCommissioned
        {
            get
            {
                // Also true when both counts are 0.
                return this.CommissionedDevices == this.TotalDevices;
            }
        }

        public string DisplayCommissionedDevices
        {
            get
            {
                return $"{this.CommissionedDevices}/{this.TotalDevices}";
            }
        }

        public string DisplayIssues
        {
            get
            {
                // Only exactly one issue takes the singular resource; 0 and 2 both use "Issues".
                // FindResource throws when the key is not found.
                return TotalIssues == 1
                       ? $"{this.TotalIssues} {App.Current.FindResource("Issue")}"
                       : $"{this.TotalIssues} {App.Current.FindResource("Issues")}";
            }
        }

        int _commissionedDevices;
        public int CommissionedDevices
        {
            get
            {
                return HasChildren ? Children.Sum(c => c.CommissionedDevices) : _commissionedDevices;
            }
            set
            {
                _commissionedDevices = value;
                OnPropertyChanged(nameof(CommissionedDevices));
            }
        }


        int _hasDevices;
        public int HasDevices
        {
            get
            {
                return _hasDevices;
            }
            set
            {
                _hasDevices = value;
                OnPropertyChanged(nameof(HasDevices));
            }
        }

        public bool HasChildren
        {
            get
            {
                return this.Children.Count > 0;
            }
        }


        public bool IsSecondToLastItem
        {
            get
            {
                // True when this node has children and every child is a leaf, so the node sits
                // directly above the bottom level.
                return Children.Count > 0 && Children.All(c => !c.HasChildren );
            }
        }
        public List<DataGridHierarchialDataModel> Children { get; set; }
        public object Data { get; set; }

        public DataGridHierarchialDataModel()
        {
            Children = new List<DataGridHierarchialDataModel>();
        }

        /// <summary>
        /// Gets the visible descendants.
        /// </summary>
        /// <value>The visible descendants.</value>
        public IEnumerable<DataGridHierarchialDataModel> VisibleDescendants
        {
            get
            {
                // Depth-first pre-order walk: each visible child is yielded, followed by its own
                // visible descendants, which matches the row order in the flat list. The query is
                // lazy and is evaluated again on each enumeration.
                return from x in Children
                       where x.IsVisible
                       from y in new[] { x }.Concat(x.VisibleDescendants)
                       select y;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Collapses this instance.
        /// </summary>
        private void Collapse()
        {
            // Direct children leave the list first. Each child is then collapsed, which removes
            // its own children in turn, so the whole subtree is cleared and every descendant's
            // IsExpanded ends false.
            DataManager.RemoveChildren(this);
            foreach (DataGridHierarchialDataModel c in Children)
            {
                c.IsExpanded = false;
                // The child is already collapsed at this point, so its HideChildren does nothing
                // more.
                c.IsVisible = false;
            }
        }

        /// <summary>
        /// Expands this instance.
        /// </summary>
        private void Expand()
        {
            // Children are inserted before their IsVisible is set. The order matters because a
            // child's ShowChildren calls AddChildren on that child, and AddChildren returns early
            // unless the child is already in the list.
            DataManager.AddChildren(this);
            foreach (DataGridHierarchialDataModel c in Children)
                c.IsVisible = true;
        }

        /// <summary>
        /// Hides the children.
        /// </summary>
        private void HideChildren()
        {
            if (IsExpanded)
            {
                DataManager.RemoveChildren(this);
                foreach (DataGridHierarchialDataModel c in Children)
                    c.IsVisible = false;
            }
        }

        /// <summary>
        /// Shows the children.
        /// </summary>
        private void ShowChildren()
        {
            if (IsExpanded)
            {
                DataManager.AddChildren(this);
                foreach (DataGridHierarchialDataModel c in Children)
                    c.IsVisible = true;
            }
        }
        #endregion

    }

    /// <summary>
    /// The flat, bindable row list. RawData holds the root nodes of the full tree, whether they are
    /// visible or not.
    /// </summary>
    public class DataGridHierarchialData : System.Collections.ObjectModel.ObservableCollection<DataGridHierarchialDataModel>
    {
        public List<DataGridHierarchialDataModel> RawData { get; set; }

        public DataGridHierarchialData()
        {
            RawData = new List<DataGridHierarchialDataModel>();
        }

        public void Initialize()
        {
            Clear();
            IEnumerable<DataGridHierarchialDataModel> visibleDescendants = from x in RawData
                                                                           where x.IsVisible
                                                                           from y in new[] { x }.Concat(x.VisibleDescendants)
                                                                           select y;

            foreach (DataGridHierarchialDataModel d in visibleDescendants)
            {
                Add(d);
            }
        }
        /// <summary>
        /// Adds the children of the specified model.
        /// </summary>
        /// <param name="d">The model.</param>
        public void AddChildren(DataGridHierarchialDataModel d)
        {
            // A node that is not a row has no place to anchor its children, so nothing is
            // inserted.
            if (!Contains(d)) return;
            // Children go right after the node, in their own order: with [A, B] and A's children
            // c1 and c2, IndexOf(A) is 0 and the list becomes [A, c1, c2, B]. Grandchildren are
            // added later, when each child's IsVisible triggers ShowChildren.
            int x = IndexOf(d);
            foreach (DataGridHierarchialDataModel c in d.Children)
            {
                x++;
                Insert(x, c);
            }
        }

        /// <summary>
        /// Removes the children of the specified model.
        /// </summary>
        /// <param name="d">The model.</param>
        public void RemoveChildren(DataGridHierarchialDataModel d)
        {
            // Removes only the direct children and skips any that are not present; deeper rows are
            // removed by the recursive Collapse.
            foreach (DataGridHierarchialDataModel c in d.Children)
            {
                if (Contains(c))
                    Remove(c);
            }
        }
    }
}
