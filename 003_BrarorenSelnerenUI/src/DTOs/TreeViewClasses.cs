using System.Collections.Generic;
using Braroren.Selneren.UI.Helpers;

namespace Braroren.Selneren.UI.DTOs
{
    /// <summary>
    /// Project shown in the tree view
    /// </summary>
    public class TreeViewProject : NotifyPropertyChanged
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TreeViewProject()
        {
            // The list starts empty so the tree binding and recursive walks can read NodeList
            // without a null check. The setter can still assign null.
            this.NodeList = new List<TreeViewNodeItem>();
        }

        /// <summary>
        /// Project name
        /// </summary>
        private string _name;

        /// <summary>
        /// Project name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                this.OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Kept as text. Nothing here parses or formats it.
        /// </summary>
        private string _projectDate;
        public string ProjectDate
        {
            get { return _projectDate; }
            set
            {
                _projectDate = value;
                this.OnPropertyChanged("ProjectDate");
            }
        }

        /// <summary>
        /// Node list recursive
        /// </summary>
        private List<TreeViewNodeItem> _nodeList;

        /// <summary>
        /// Node list recursive
        /// </summary>
        public List<TreeViewNodeItem> NodeList
        {
            get { return _nodeList; }
            set
            {
                // Replacing the list notifies the view. Adding to or removing from the existing
                // List raises no event, so the tree does not refresh for those changes.
                _nodeList = value;
                this.OnPropertyChanged("NodeList");
            }
        }
        
    }


    /// <summary>
    /// Item
    /// </summary>
    public class TreeViewNodeItem : NotifyPropertyChanged
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TreeViewNodeItem()
        {
            // Children start empty for the same reason as the project's list. Nesting depth is not
            // limited.
            this.NodeList = new List<TreeViewNodeItem>();
        }

        /// <summary>
        /// Name item
        /// </summary>
        private string _name;

        /// <summary>
        /// Name item
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                this.OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Index
        /// </summary>
        private int _index;

        /// <summary>
        /// Index
        /// </summary>
        public int Index
        {
            get { return _index; }
            set
            {
                _index = value;
                this.OnPropertyChanged("Index");
            }
        }

        /// <summary>
        /// Identifier hagercad
        /// </summary>
        private int _identifierHagercad;

        /// <summary>
        /// Identifier hagercad
        /// </summary>
        public int IdentifierHagercad
        {
            get { return _identifierHagercad; }
            set
            {
                _identifierHagercad = value;
                this.OnPropertyChanged("IdentifierHagercad");
            }
        }

        /// <summary>
        /// Id
        /// </summary>
        private int _id;

        /// <summary>
        /// Id
        /// </summary>
        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                this.OnPropertyChanged("Id");
            }
        }

        /// <summary>
        /// Product informatio item
        /// </summary>
        private List<ProductInformationItem> _productInfo;

        /// <summary>
        /// Product informatio item
        /// </summary>
        public List<ProductInformationItem> ProductInformationList
        {
            // Unlike NodeList, this list is not created in the constructor and stays null until
            // assigned.
            get { return _productInfo; }
            set
            {
                _productInfo = value;
                this.OnPropertyChanged("ProductInformationList");
            }
        }

        /// <summary>
        /// Node list
        /// </summary>
        private List<TreeViewNodeItem> _nodeList;

        /// <summary>
        /// Node list
        /// </summary>
        public List<TreeViewNodeItem> NodeList
        {
            get { return _nodeList; }
            set
            {
                // As with the project, only assigning a new list refreshes the view.
                _nodeList = value;
                this.OnPropertyChanged("NodeList");
            }
        }
    }
}
