/*
 * Sorts a flat list of group alarm settings into five sections by type for a view, and tracks a
 * per-section "select all" flag and whether any alarm is selected. The caller assigns GroupAlarms
 * and then calls Initialize, which splits the list by Type into five observable collections and
 * hooks each item's PropertyChanged through the collections' CollectionChanged handler. Setting a
 * section flag pushes IsSelected onto every item in that section. Any item property change
 * recomputes ShowNoAlarmSelectedError over all sections. NavigateBack requests navigation to
 * "AlarmsViewModel".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Helpers;
using Braroren.Selneren.UI.DTOs;

namespace Braroren.Selneren.UI.ViewModels
{
    public class GroupAlarmViewModel : BaseViewModel
    {
        #region Fields

        private ICommand _navigateBack;
        /// <summary>
        /// Backing stores for the five sections; each stays null until Initialize assigns it, so
        /// members that enumerate them only work after Initialize.
        /// </summary>
        private ObservableCollection<GroupAlarmSetting> _Trip;
        private ObservableCollection<GroupAlarmSetting> _Custom;
        private ObservableCollection<GroupAlarmSetting> _Advanced;
        private ObservableCollection<GroupAlarmSetting> _Other;
        private ObservableCollection<GroupAlarmSetting> _Commands;
        /// <summary>
        /// Cached whole-section flags; they are derived from the items only when a section
        /// collection is assigned, and a change to a single item does not update them.
        /// </summary>
        private bool _IsTripSectionSelected;
        private bool _IsOtherSectionSelected;
        private bool _IsCommandsSectionSelected;
        private bool _IsAdvancedSectionSelected;
        private bool _IsCustomSectionSelected;
        /// <summary>
        /// The sections hold the same GroupAlarmSetting objects as this list, so selecting through
        /// a section changes the item seen here too.
        /// </summary>
        private List<GroupAlarmSetting> _selectedGroupAlarms;
        private bool _ShowNoAlarmSelectedError;

        #endregion

        #region Properties

        /// <summary>
        /// Builds a new list on each read, concatenated in the order Trip, Advanced, Commands,
        /// Other, Custom; Concat throws on a null section, so this needs all five assigned.
        /// </summary>
        public List<GroupAlarmSetting> AllGroupAlarms => Trip.Concat(Advanced).Concat(Commands).Concat(Other).Concat(Custom).ToList() ;

        /// <summary>
        /// Assigning a section notifies the list and its availability, then derives the select-all
        /// flag from the items; the other four sections work the same way.
        /// </summary>
        public ObservableCollection<GroupAlarmSetting> Trip
        {
            get { return _Trip; }
            set
            {
                _Trip = value;
                OnPropertyChanged("Trip");
                OnPropertyChanged("IsTripSectionAvailable");
                // Written to the field rather than the property so the items keep their own
                // IsSelected; Enumerable.All is true for an empty list, and with 3 items of which
                // 2 are selected it is false.
                _IsTripSectionSelected = Trip.All(s => s.IsSelected);
                OnPropertyChanged("IsTripSectionSelected");
            }
        }

        public ObservableCollection<GroupAlarmSetting> Custom
        {
            get { return _Custom; }
            set
            {
                _Custom = value;
                OnPropertyChanged("Custom");
                OnPropertyChanged("IsCustomSectionAvailable");
                _IsCustomSectionSelected = Custom.All(s => s.IsSelected);
                OnPropertyChanged("IsCustomSectionSelected");
            }
        }

        public ObservableCollection<GroupAlarmSetting> Advanced
        {
            get { return _Advanced; }
            set
            {
                _Advanced = value;
                OnPropertyChanged("Advanced");
                OnPropertyChanged("IsAdvancedSectionAvailable");
                _IsAdvancedSectionSelected = Advanced.All(s => s.IsSelected);
                OnPropertyChanged("IsAdvancedSectionSelected");
            }
        }
        public ObservableCollection<GroupAlarmSetting> Other
        {
            get { return _Other; }
            set
            {
                _Other = value;
                OnPropertyChanged("Other");
                OnPropertyChanged("IsOtherSectionAvailable");
                _IsOtherSectionSelected = Other.All(s => s.IsSelected);
                OnPropertyChanged("IsOtherSectionSelected");
            }
        }
        public ObservableCollection<GroupAlarmSetting> Commands
        {
            get { return _Commands; }
            set
            {
                _Commands = value;
                OnPropertyChanged("Commands");
                OnPropertyChanged("IsCommandsSectionAvailable");
                _IsCommandsSectionSelected = Commands.All(s => s.IsSelected);
                OnPropertyChanged("IsCommandsSectionSelected");
            }
        }
        #endregion

        #region Commands

        public GroupAlarmViewModel()
        {
        }
        public ICommand NavigateBack
        {
            get { return _navigateBack; }
            set
            {
                _navigateBack = value;
                OnPropertyChanged("NavigateBack");
            }
        }

        /// <summary>
        /// Name and Title return the same string.
        /// </summary>
        public override string Name => "GroupAlarmViewModel";
        public override string Title => "GroupAlarmViewModel";

        public override void Awake()
        {
        }

        #region HomePage Trip
        /// <summary>
        /// False for a null or empty section; it is only re-notified when the section collection is
        /// replaced, and later Add calls do not refresh it.
        /// </summary>
        public bool IsTripSectionAvailable
        {
            get
            {
                var list = Trip;
                if (list == null) return false;
                return list.Any();
            }
        }

        public bool IsTripSectionSelected
        {
            get { return _IsTripSectionSelected; }
            set
            {
                _IsTripSectionSelected = value;
                OnPropertyChanged("IsTripSectionSelected");
                // Pushes the flag to every item; setting true on a Trip section of 3 items with 2
                // selected also selects the third, and each item that raises PropertyChanged then
                // triggers GroupAlarmSettingValueChanged.
                foreach (var a in Trip)
                    a.IsSelected = value;
            }
        }
        #endregion

        #region HomePage Other
        public bool IsOtherSectionAvailable
        {
            get
            {
                var list = Other;
                if (list == null) return false;
                return list.Any();
            }
        }

        public bool IsOtherSectionSelected
        {
            get { return _IsOtherSectionSelected; }
            set
            {
                _IsOtherSectionSelected = value;
                OnPropertyChanged("IsOtherSectionSelected");
                // Only Other items change here; other sections and their flags are untouched.
                foreach (var a in Other)
                    a.IsSelected = value;
            }
        }
        #endregion

        #region HomePage Commands
        public bool IsCommandsSectionAvailable
        {
            get
            {
                var list = Commands;
                if (list == null) return false;
                return list.Any();
            }
        }

        public bool IsCommandsSectionSelected
        {
            get { return _IsCommandsSectionSelected; }
            set
            {
                _IsCommandsSectionSelected = value;
                OnPropertyChanged("IsCommandsSectionSelected");
                foreach (var a in Commands)
                    a.IsSelected = value;
            }
        }
        #endregion

        #region HomePage Advanced
        public bool IsAdvancedSectionAvailable
        {
            get
            {
                var list = Advanced;
                if (list == null) return false;
                return list.Any();
            }
        }

        public bool IsAdvancedSectionSelected
        {
            get { return _IsAdvancedSectionSelected; }
            set
            {
                _IsAdvancedSectionSelected = value;
                OnPropertyChanged("IsAdvancedSectionSelected");
                foreach (var a in Advanced)
                    a.IsSelected = value;
            }
        }
        #endregion

        #region HomePage Custom
        public bool IsCustomSectionAvailable
        {
            get
            {
                var list = Custom;
                if (list == null) return false;
                return list.Any();
            }
        }

        public bool IsCustomSectionSelected
        {
            get { return _IsCustomSectionSelected; }
            set
            {
                _IsCustomSectionSelected = value;
                OnPropertyChanged("IsCustomSectionSelected");
                foreach (var a in Custom)
                    a.IsSelected = value;
            }
        }
        #endregion
        /// <summary>
        /// True when no alarm in any section is selected; Initialize sets it false and
        /// GroupAlarmSettingValueChanged recomputes it.
        /// </summary>
        public bool ShowNoAlarmSelectedError
        {
            get { return _ShowNoAlarmSelectedError; }
            set
            {
                _ShowNoAlarmSelectedError = value;
                OnPropertyChanged("ShowNoAlarmSelectedError");
            }
        }

        /// <summary>
        /// Input list that must be assigned before Initialize, which filters it five times; a null
        /// list makes Where throw ArgumentNullException.
        /// </summary>
        public List<GroupAlarmSetting> GroupAlarms
        {
            get { return _selectedGroupAlarms; }
            set
            {
                _selectedGroupAlarms = value;
                OnPropertyChanged("GroupAlarms");
            }
        }
        /// <summary>
        /// Each section subscribes to CollectionChanged before items are added, so every added item
        /// gets its PropertyChanged hook, and each list is filled before it is assigned so the
        /// setter sees the full contents. Items whose Type is none of the five values go to no
        /// section.
        /// </summary>
        public override void Initialize()
        {
            // A new back command is created on each Initialize call.
            NavigateBack = new RelayCommand((_) => NavigateBackClick(), null);
            ShowNoAlarmSelectedError = false;
            var triplist = new ObservableCollection<GroupAlarmSetting>();
            triplist.CollectionChanged += ItemsCollectionChanged;
            foreach (var a in GroupAlarms.Where(a => a.Type == GroupAlarmTypeEnum.Trip))
                triplist.Add(a);
            Trip = triplist;

            var otherlist = new ObservableCollection<GroupAlarmSetting>();
            otherlist.CollectionChanged += ItemsCollectionChanged;
            foreach (var a in GroupAlarms.Where(a => a.Type == GroupAlarmTypeEnum.Other))
                otherlist.Add(a);
            Other = otherlist;

            var commandslist = new ObservableCollection<GroupAlarmSetting>();
            commandslist.CollectionChanged += ItemsCollectionChanged;
            foreach (var a in GroupAlarms.Where(a => a.Type == GroupAlarmTypeEnum.Commands))
                commandslist.Add(a);
            Commands = commandslist;

            var advancedlist = new ObservableCollection<GroupAlarmSetting>();
            advancedlist.CollectionChanged += ItemsCollectionChanged;
            foreach (var a in GroupAlarms.Where(a => a.Type == GroupAlarmTypeEnum.Advanced))
                advancedlist.Add(a);
            Advanced = advancedlist;

            var customlist = new ObservableCollection<GroupAlarmSetting>();
            customlist.CollectionChanged += ItemsCollectionChanged;
            foreach (var a in GroupAlarms.Where(a => a.Type == GroupAlarmTypeEnum.Custom))
                customlist.Add(a);
            Custom = customlist;
        }
        /// <summary>
        /// Entries in NewItems gain the hook and entries in OldItems lose it, one subscription per
        /// add; Reset notifications carry neither list and change no subscriptions.
        /// </summary>
        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var newItem in e.NewItems)
                {
                    (newItem as INotifyPropertyChanged).PropertyChanged += GroupAlarmSettingValueChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (var oldItem in e.OldItems)
                {
                    (oldItem as INotifyPropertyChanged).PropertyChanged -= GroupAlarmSettingValueChanged;
                }
            }
        }

        /// <summary>
        /// Runs for any property change on an item, not only IsSelected, and rescans all five
        /// sections through AllGroupAlarms; deselecting the last selected alarm makes the error
        /// true.
        /// </summary>
        private void GroupAlarmSettingValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is GroupAlarmSetting))
                return;
            ShowNoAlarmSelectedError = !AllGroupAlarms.Any(a => a.IsSelected);
        }   

        public override void OnExit()
        {
                }

        /// <summary>
        /// Raises NavigateEvent with the target view model name to return to the alarms view.
        /// </summary>
        public void NavigateBackClick()
        {
            NavigateEvent.Invoke("AlarmsViewModel");
        }



        #endregion
    }
}
