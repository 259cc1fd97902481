/*
 * Loads a commissioning project from a JSON text file, shows its structure as a hierarchical grid,
 * and keeps each node's device-link flag in step with the main window's connection state. ReadFile
 * deserializes the project and caches it by hash. CreateTreeViewItems then builds a
 * TreeViewNodeItem hierarchy from the flat structure list, and PopulateTree wraps it in grid
 * models carrying per-node device, commissioning and issue counts. The selected project is kept in
 * shared static ConstantsProperties state, which tree building and link checks both read, so it
 * must be set before they run. Once Initialize starts the timer, a background worker polls the
 * connection flag every two seconds and re-marks linked nodes whenever it changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.DTOs;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// The page's view model. It is stateful across visits, since the timer, the worker and the
    /// built tree live as long as the instance.
    /// </summary>
    public class CommisioningProjectViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Created by InitDispatcher but not started until Initialize. OnExit stops it.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// Runs ReloadData off the UI thread. CronJob starts it only when it is idle, so at most
        /// one reload runs at a time.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        /// <summary>
        /// Last connection state applied to the tree. ReloadData compares the main window's state
        /// against it to detect a change.
        /// </summary>
        private bool _isDeviceConnected;

        private ICommand _loadFileCommand;
        private string _contentTextBlock;
        private string _notes;
        private string _projectName;
        private BrarorenCadProject _BrarorenCadProject;
        private List<BrarorenCadProject> _BrarorenCadProjectList;
        private List<TreeViewNodeItem> _items;
        private List<string> _test;
        private DataGridHierarchialData _treeViewDataManger;

        /// <summary>
        /// Resolved from the container and used to remember the path of the last file read
        /// successfully, so it can be re-read after returning from the enclosure page.
        /// </summary>
        private readonly CommissioningViewModel _previousPage;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly CommissioningEnclosureViewModel _commisioningEnclosureViewModel;

        /// <summary>
        /// Wires the commands and hooks the worker before InitDispatcher creates the timer, so the
        /// first tick always finds a handler. GetRequiredService throws if any of the three view
        /// models is not registered.
        /// </summary>
        public CommisioningProjectViewModel()
        {
            LoadFileCommand = new RelayCommand(x => { LoadFile(); });
            Navigate = new RelayCommand(OnNavigate);
            EnclosureClickedCommand = new RelayCommand(OnEnclosureClicked);

            var dependency = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = dependency.GetRequiredService<MainWindowViewModel>();
            _worker.DoWork += (ReloadData);
            _previousPage = dependency.GetRequiredService<CommissioningViewModel>();
            _commisioningEnclosureViewModel = dependency.GetRequiredService<CommissioningEnclosureViewModel>();
            InitDispatcher();
        }

        /// <summary>
        /// Disposes only the worker; the timer is stopped separately in OnExit.
        /// </summary>
        public void Dispose()
        {
            _worker.Dispose();
        }

        /// <summary>
        /// Runs on the worker thread. It does nothing unless the connection state has flipped since
        /// the last run, then re-marks every top-level root's descendants and records the new
        /// state.
        /// </summary>
        private void ReloadData(object sender, DoWorkEventArgs e)
        {
            var isConnected = _mainWindowViewModel.IsDeviceConnected;
            if (IsDeviceConnected != isConnected)
            {
                if (TreeViewDataManger?.RawData != null)
                {
                    foreach (var rawData in TreeViewDataManger.RawData)
                    {
                        this.SetLinkedDevice(rawData, isConnected);
                    }
                }

                // Stored only after the tree is updated, so a change that arrives mid-walk is
                // picked up on the next tick.
                IsDeviceConnected = isConnected;
            }
        }

        private void InitDispatcher()
        {
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += CronJob;
            // Hours, minutes, seconds: a two-second polling period.
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 2);
        }

        /// <summary>
        /// Runs on the dispatcher thread. A tick that lands while a reload is still running is
        /// skipped rather than queued.
        /// </summary>
        private void CronJob(object sender, System.EventArgs e)
        {
            if (!_worker.IsBusy)
            {
                _worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Raises PropertyChanged only on a real change. When written from ReloadData, the event is
        /// raised on the worker thread.
        /// </summary>
        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                if (value != _isDeviceConnected)
                {
                    _isDeviceConnected = value;
                    OnPropertyChanged(nameof(IsDeviceConnected));
                }
            }
        }

        public ICommand Navigate { get; set; }

        private void OnNavigate(object obj)
        {
            NavigateEvent("CommissioningFirstPage");
        }

        public ICommand EnclosureClickedCommand { get; set; }

        /// <summary>
        /// Saves the current notes into the selected project, builds a breadcrumb from the clicked
        /// grid row, records the row's identifier in shared state for the enclosure page, then
        /// navigates there. The parameter must be a DataGridHierarchialDataModel whose Data is a
        /// TreeViewNodeItem, or the casts throw.
        /// </summary>
        private void OnEnclosureClicked(object obj)
        {
            if (ConstantsProperties.SelectedBrarorenCadProject != null)
            {
                ConstantsProperties.SelectedBrarorenCadProject.Notes = _notes;
            }

            DataGridHierarchialDataModel root = (DataGridHierarchialDataModel)obj;
            var list = new List<string>();
            // Names are collected from the clicked row upward, so reversing them gives
            // top-to-bottom order, e.g. rows B then C become "B > C".
            GetLevelNames(root, ref list);
            list.Reverse();
            ConstantsProperties.SelectedEnclosureLevelNames = string.Join(" > ", list);
            ConstantsProperties.SelectedEnclosureIdentifier = ((TreeViewNodeItem)root.Data).IdentifierHagercad;
            // The handler removes itself when it fires, so each click adds one subscription that
            // is consumed by the next return from that page.
            _commisioningEnclosureViewModel.OnEnclosureNavigateBack += OnEnclosureViewModelNavigateBack;
            NavigateEvent("CommissioningEnclosurePage");
        }

        /// <summary>
        /// Walks up through Parent links, adding each name until it reaches a row with no parent.
        /// That parentless top row's own name is never added, so for A &gt; B &gt; C with C clicked
        /// the list is [C, B].
        /// </summary>
        private void GetLevelNames(DataGridHierarchialDataModel dataGridHierarchialDataModel, ref List<string> list)
        {
            if (dataGridHierarchialDataModel.Parent != null)
            {
                list.Add(((TreeViewNodeItem)dataGridHierarchialDataModel.Data).Name);
                GetLevelNames(dataGridHierarchialDataModel.Parent, ref list);
            }
        }

        public override string Name => "CommissioningViewModel";

        public override string Title => "CommissioningViewModel";

        public ICommand LoadFileCommand
        {
            get => _loadFileCommand;
            set
            {
                _loadFileCommand = value;
                OnPropertyChanged(nameof(LoadFileCommand));
            }
        }

        public List<string> TestList
        {
            get => _test;
            set
            {
                _test = value;
                OnPropertyChanged(nameof(TestList));
            }
        }

        public string ContentBlocText
        {
            get => _contentTextBlock;
            set
            {
                _contentTextBlock = value;
                OnPropertyChanged(nameof(ContentBlocText));
            }
        }

        /// <summary>
        /// Also writes the text straight into the shared selected project, so edits are kept even
        /// without an explicit save; the setter does nothing to the project when none is selected.
        /// </summary>
        public string Notes
        {
            get => _notes;
            set
            {
                _notes = value;
                if (ConstantsProperties.SelectedBrarorenCadProject != null)
                {
                    ConstantsProperties.SelectedBrarorenCadProject.Notes = _notes;
                }
                OnPropertyChanged(nameof(Notes));
            }
        }

        public BrarorenCadProject BrarorenCadProjectProperty
        {
            get => _BrarorenCadProject;
            set
            {
                _BrarorenCadProject = value;
                OnPropertyChanged(nameof(BrarorenCadProjectProperty));
            }
        }

        public List<BrarorenCadProject> BrarorenCadProjectList
        {
            get => _BrarorenCadProjectList;
            set
            {
                _BrarorenCadProjectList = value;
                OnPropertyChanged(nameof(BrarorenCadProjectList));
            }
        }

        public List<TreeViewNodeItem> NodeItems
        {
            get => _items;
            set
            {
                _items = value;
                OnPropertyChanged(nameof(NodeItems));
            }
        }

        public string ProjectName
        {
            get => _projectName;
            set
            {
                _projectName = value;
                OnPropertyChanged(nameof(ProjectName));
            }
        }

        /// <summary>
        /// Called on entering the page. It first syncs the cached connection state so existing rows
        /// show correct link flags immediately, without waiting two seconds for the first tick.
        /// </summary>
        public override void Initialize()
        {
            IsDeviceConnected = _mainWindowViewModel.IsDeviceConnected;

            if (TreeViewDataManger?.RawData != null)
            {
                foreach (var rawData in TreeViewDataManger?.RawData)
                {
                    this.SetLinkedDevice(rawData, IsDeviceConnected);
                }
            }

            // Polling starts only here, so ReloadData never runs before the page has been
            // initialized.
            _dispatcherTimer.Start();
        }

        private string _values;
        public string Values
        {
            get => _values;
            set
            {
                _values = value;
                OnPropertyChanged(nameof(Values));
            }
        }

        /// <summary>
        /// The filter admits both .txt and .json files. The path is remembered on the previous page
        /// only when the user confirms and the content parses, so a bad file never replaces a good
        /// remembered path.
        /// </summary>
        private void LoadFile()
        {
            // Open document
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog {DefaultExt = ".txt", Filter = "Text documents (.txt)|*.txt;*.json"};

            // Display OpenFileDialog by calling ShowDialog method
            var result = dlg.ShowDialog();

            // Get the selected file name and display in a TextBox
            if (result.Value && TryRead(dlg.FileName))
            {
                _previousPage.SelectedDocumentPath = dlg.FileName;
            }
        }

        /// <summary>
        /// Turns any failure from ReadFile, whether an I/O error, malformed JSON or a null hash,
        /// into the unsupported-file popup and a false result.
        /// </summary>
        private bool TryRead(string selectedDocumentPath)
        {
            try
            {
                ReadFile(selectedDocumentPath);
                return true;
            }
            catch (System.Exception)
            {
                ShowUnsupportedFilePopup();
                return false;
            }
        }

        /// <summary>
        /// The project hash is the cache key in ConstantsProperties.CommissioningProjectList. When
        /// the hash is already cached, the cached instance wins over the freshly parsed one, so
        /// state held on it (notes, commissioning data) survives re-reading the same file.
        /// </summary>
        public void ReadFile(string selectedDocumentPath)
        {
            // Open document
            StreamReader sr = new StreamReader(selectedDocumentPath);

            // Read contents of file into a string
            string fileContents = sr.ReadToEnd();

            // Close the file
            sr.Close();

            // A file whose content is empty or "null" yields a null item, which the null hash
            // check below rejects.
            BrarorenCadProject item = JsonConvert.DeserializeObject<BrarorenCadProject>(fileContents);

            // Hash of the project is used as the project key
            string projectHash = item?.GetHash();
            if (projectHash == null)
            {
                throw new System.Exception("Invalid file");
            }
            ConstantsProperties.SelectedBrarorenCadProject = item;

            // Check to see if the project already exists, and jut return the existing project
            if (!ConstantsProperties.CommissioningProjectList().ContainsKey(projectHash))
            {
                ConstantsProperties.CommissioningProjectList().Add(projectHash, ConstantsProperties.SelectedBrarorenCadProject);
            }
            else
            {
                // Discards the newly parsed object in favour of the earlier instance with the same
                // hash.
                ConstantsProperties.SelectedBrarorenCadProject = ConstantsProperties.CommissioningProjectList()[projectHash];
            }

            // The tree is built only after the selected project is final, because PopulateTree and
            // SetLinkedDevice read its ProductInformations.
            List<TreeViewNodeItem> item1 = CreateTreeViewItems(ConstantsProperties.SelectedBrarorenCadProject);
            NodeItems = item1;
            ProjectName = ConstantsProperties.SelectedBrarorenCadProject.ProjectName;
            Notes = ConstantsProperties.SelectedBrarorenCadProject.Notes;
            // Setting Notes here also writes the value back into the selected project through the
            // setter; the value is the same one just read from it.
            this.GetDataGridHierarchialData(item1);
        }

        /// <summary>
        /// Hands the popup view model this page's navigation callback, then asks the main window to
        /// update popup visibility.
        /// </summary>
        private void ShowUnsupportedFilePopup()
        {
            _mainWindowViewModel.ChangePopUp(new UnsupportedCommissioningFileViewViewModel(NavigateEvent), true, true);
            _mainWindowViewModel.ChangePopUpVisibility(null);
        }

        /// <summary>
        /// Holds the grid data; ReloadData and Initialize walk its RawData roots. Each file read
        /// replaces the whole object rather than editing it.
        /// </summary>
        public DataGridHierarchialData TreeViewDataManger
        {
            get => _treeViewDataManger;
            set
            {
                _treeViewDataManger = value;
                OnPropertyChanged(nameof(TreeViewDataManger));
            }
        }

        /// <summary>
        /// Builds one grid root per top-level tree item, marks each visible, and flags only the
        /// first as expanded and as the project-name row. An empty list yields an initialized grid
        /// with no rows.
        /// </summary>
        private void GetDataGridHierarchialData(List<TreeViewNodeItem> nodeItems)
        {
            var data = new DataGridHierarchialData();
            for (var index = 0; index < nodeItems.Count; index++)
            {
                var nodeItem = nodeItems[index];
                DataGridHierarchialDataModel root = null;
                this.PopulateTree(ref root, nodeItem, data);
                root.IsVisible = true;
                if (index == 0)
                {
                    root.IsExpanded = true;
                    root.IsProjectName = true;
                }

                data.RawData.Add(root);
            }

            data.Initialize();
            TreeViewDataManger = data;
        }

        /// <summary>
        /// Sets IsDeviceLinked on every descendant of the given root but not on the root itself.
        /// When connected, a node counts as linked if any product located at it, other than types
        /// containing "TM", has the serial number of ConstantsProperties.GetProduct(); when
        /// disconnected, every flag is cleared.
        /// </summary>
        public void SetLinkedDevice(DataGridHierarchialDataModel root, bool isConnected)
        {
            foreach (var child in root.Children)
            {
                var node = (TreeViewNodeItem)child.Data;
                var productsInformations = ConstantsProperties.SelectedBrarorenCadProject.ProductInformations.Where(x => x.IdentifierLocationOfProduct == node.IdentifierHagercad).Where(x => !x.ProductType.Contains("TM")).ToList();
                if (!isConnected)
                {
                    child.IsDeviceLinked = false;
                }
                else
                {
                    var enumerators = productsInformations.Any(x => x.SerialNumber == ConstantsProperties.GetProduct().SerialNumber);
                    child.IsDeviceLinked = enumerators;
                }

                this.SetLinkedDevice(child, isConnected);
            }
        }

        /// <summary>
        /// On the first call root is null, so a root model wrapping rootNode is created without
        /// counters. Each recursive call passes an existing child, which takes the second branch
        /// and only appends that node's children. Counters therefore exist on every level except
        /// the top one.
        /// </summary>
        public void PopulateTree(ref DataGridHierarchialDataModel root, TreeViewNodeItem rootNode, DataGridHierarchialData data)
        {
            if (root == null)
            {
                root = new DataGridHierarchialDataModel { Data = rootNode, DataManager = data };
                foreach (var nodeItem in rootNode.NodeList)
                {
                    var productsInformations = ConstantsProperties.SelectedBrarorenCadProject.ProductInformations.Where(x => x.IdentifierLocationOfProduct == nodeItem.IdentifierHagercad).ToList();
                    var commissionedState = productsInformations.Select(p => p.CommissionedStatus).ToList();
                    var isSavedDevice = productsInformations.Any(x => x.SerialNumber == ConstantsProperties.GetProduct().SerialNumber);
                    // Example: three products at this node, with statuses Commissioned,
                    // PartiallyCommissioned and another status, and ErrorNumbers 0, 2 and 1, give
                    // TotalDevices 3, CommissionedDevices 2 and TotalIssues 3. The link test here
                    // does not exclude product types containing "TM", unlike SetLinkedDevice.
                    var dataGridHierarchialDataModel = new DataGridHierarchialDataModel { 
                        Data = nodeItem, 
                        TotalDevices = productsInformations == null ? 0 : productsInformations.Count, 
                        IsDeviceLinked = this.IsDeviceConnected && isSavedDevice, 
                        CommissionedDevices = commissionedState == null ? 0 : commissionedState.Count(d => d.Status == CommissioningStatusEnum.Commissioned || d.Status == CommissioningStatusEnum.PartiallyCommissioned),
                        TotalIssues = commissionedState == null ? 0 : commissionedState.Sum(d => d.ErrorNumber),
                        DataManager = data 
                    };
                    // The child is built before it is attached, so the whole subtree exists before
                    // AddChild runs.
                    this.PopulateTree(ref dataGridHierarchialDataModel, nodeItem, data);
                    root.AddChild(dataGridHierarchialDataModel);
                }
            }
            else
            {
                foreach (var nodeItem in rootNode.NodeList)
                {
                    var productsInformations = ConstantsProperties.SelectedBrarorenCadProject.ProductInformations.Where(x => x.IdentifierLocationOfProduct == nodeItem.IdentifierHagercad).ToList();
                    var commissionedState = productsInformations.Select(p => p.CommissionedStatus).ToList();
                    // GetProduct is consulted only while connected; otherwise the node starts
                    // unlinked.
                    var isSavedDevice = this.IsDeviceConnected ? productsInformations.Any(x => x.SerialNumber == ConstantsProperties.GetProduct().SerialNumber) : false;
                    var dataGridHierarchialDataModel = new DataGridHierarchialDataModel
                    {
                        Data = nodeItem,
                        TotalDevices = productsInformations == null ? 0 : productsInformations.Count,
                        IsDeviceLinked = isSavedDevice,
                        CommissionedDevices = commissionedState == null ? 0 : commissionedState.Count(d => d.Status == CommissioningStatusEnum.Commissioned || d.Status == CommissioningStatusEnum.PartiallyCommissioned),
                        TotalIssues = commissionedState == null ? 0 : commissionedState.Sum(d => d.ErrorNumber),
                        DataManager = data
                    };
                    this.PopulateTree(ref dataGridHierarchialDataModel, nodeItem, data);
                    root.AddChild(dataGridHierarchialDataModel);
                }
            }
        }

        /// <summary>
        /// Walks ProjectStructure in its given order. For each item it either fills in an
        /// already-created child stub (when the item has a parent and is found) or adds it as a new
        /// top-level node, and in both cases it attaches stubs for its direct children. This relies
        /// on parents appearing before their children. Example: A(1), B(parent 1), C(parent 2)
        /// gives [A], with A holding B and B holding C. A child listed before its parent becomes an
        /// extra top-level node.
        /// </summary>
        private List<TreeViewNodeItem> CreateTreeViewItems(BrarorenCadProject Items)
        {
            var list = new List<TreeViewNodeItem>();
            // Create a list of "Treeview" items
            foreach (ProjectStructureItem item in Items.ProjectStructure)
            {
                // Find list of items in the order in which they are shown in the CAD
                var nodeList = Items.ProjectStructure.Where(x => x.ParentId != null && x.ParentId == item.Id);

                // Now that we have a parent get the node structure and place it in the list of Treeview items     
                var responseList = new List<TreeViewNodeItem>();
                // The return value is ignored. Matches are read from responseList, which collects
                // each recursion level's result, including nulls.
                FindNode(responseList, list, item.Id);

                if (item.ParentId != null)
                {
                    // Only a found, non-null stub is filled in; if none is found, control falls
                    // through and the item becomes top-level.
                    if (responseList.Any(x => x != null))
                    {
                        var node = responseList.FirstOrDefault(x => x != null);
                        if (node == null)
                        {
                            node = new TreeViewNodeItem();
                            node.NodeList = new List<TreeViewNodeItem>();
                            node.Id = item.Id;
                            node.IdentifierHagercad = item.IdentifierHagercad;
                            node.Name = !string.IsNullOrEmpty(item.StructureNodeLabel)
                                        ? item.StructureNodeName + ", " + item.StructureNodeLabel
                                        : item.StructureNodeName;

                            foreach (ProjectStructureItem nodeItem in nodeList)
                            {
                                var newNode = new TreeViewNodeItem
                                {
                                    Id = nodeItem.Id,
                                    IdentifierHagercad = nodeItem.IdentifierHagercad,
                                    NodeList = new List<TreeViewNodeItem>(),
                                    Name = !string.IsNullOrEmpty(nodeItem.StructureNodeLabel)
                                                ? nodeItem.StructureNodeName + ", " + nodeItem.StructureNodeLabel
                                                : nodeItem.StructureNodeName
                                }; 
                                
                                node.NodeList.Add(newNode);
                            }
                        }
                        else
                        {                            
                            foreach (ProjectStructureItem nodeItem in nodeList)
                            {
                                node.NodeList.Add(new TreeViewNodeItem
                                {
                                    Id = nodeItem.Id,
                                    IdentifierHagercad = nodeItem.IdentifierHagercad,
                                    NodeList = new List<TreeViewNodeItem>(),
                                    Name = !string.IsNullOrEmpty(nodeItem.StructureNodeLabel)
                                                ? nodeItem.StructureNodeName + ", " + nodeItem.StructureNodeLabel
                                                : nodeItem.StructureNodeName
                                });
                            }
                        }

                        // Only nodes reached through this branch get a product list, and it stays
                        // empty unless the item is a location with products assigned.
                        node.ProductInformationList = new List<ProductInformationItem>();
                        if (item.IsLocation)
                        {
                            var productinformations = Items.ProductInformations.Where(x => x.IdentifierLocationOfProduct == item.IdentifierHagercad).ToList();
                            if (productinformations != null && productinformations.Count > 0)
                            {
                                node.ProductInformationList = productinformations;
                            }
                        }
                        continue;
                    }
                }

                // Path for root items and for children not found among earlier nodes.
                var treeViewNodeItem = new TreeViewNodeItem();
                treeViewNodeItem.NodeList = new List<TreeViewNodeItem>();
                treeViewNodeItem.Id = item.Id;
                treeViewNodeItem.IdentifierHagercad = item.IdentifierHagercad;
                treeViewNodeItem.Name = !string.IsNullOrEmpty(item.StructureNodeLabel)
                                            ? item.StructureNodeName + ", " + item.StructureNodeLabel
                                            : item.StructureNodeName;

                foreach (ProjectStructureItem nodeItem in nodeList)
                {
                    treeViewNodeItem.NodeList.Add(new TreeViewNodeItem{
                        Id = nodeItem.Id,
                        IdentifierHagercad = nodeItem.IdentifierHagercad,
                        NodeList = new List<TreeViewNodeItem>(),
                        Name = !string.IsNullOrEmpty(nodeItem.StructureNodeLabel)
                                            ? nodeItem.StructureNodeName + ", " + nodeItem.StructureNodeLabel
                                            : nodeItem.StructureNodeName });
                }

                list.Add(treeViewNodeItem);
            }
            return list;
        }
       

        /// <summary>
        /// Searches one level only, returning the first node whose Id matches, or null.
        /// </summary>
        private TreeViewNodeItem FindNextNode(List<TreeViewNodeItem> list, int parrent)
        {
            foreach (var node in list)
            {
                if (node.Id == parrent)
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches the current level first and otherwise recurses into every node's children,
        /// appending each call's result to responseList. The return value is the result of the last
        /// child searched, so a match found deeper may appear only in responseList.
        /// </summary>
        private TreeViewNodeItem FindNode(List<TreeViewNodeItem> responseList, List<TreeViewNodeItem> list, int parrent)
        {
            if (responseList == null)
            {
                responseList = new List<TreeViewNodeItem>();
            }

            TreeViewNodeItem node = null;
            if (FindNextNode(list, parrent) != null)
            {
                node = FindNextNode(list, parrent);
            }
            else
            {
                foreach (var item in list)
                {
                    node = FindNode(responseList, item.NodeList, parrent);
                }
            }

            responseList.Add(node);
            return node;
        }

        private void OnEnclosureViewModelNavigateBack(object sender, System.EventArgs e)
        {
            // Unsubscribes first so this runs once per enclosure visit, then re-reads the
            // remembered file so the grid's counters are rebuilt from the cached project.
            _commisioningEnclosureViewModel.OnEnclosureNavigateBack -= OnEnclosureViewModelNavigateBack;
            if (_previousPage?.SelectedDocumentPath != null)
            {
                TryRead(_previousPage.SelectedDocumentPath);
            }
        }

        public override void Awake()
        {
            
        }

        /// <summary>
        /// Stops polling when leaving the page; Initialize restarts it on the next visit.
        /// </summary>
        public override void OnExit()
        {
            _dispatcherTimer.Stop();
        }
    }
}
