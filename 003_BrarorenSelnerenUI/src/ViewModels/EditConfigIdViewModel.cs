/*
 * Popup for editing one of three text values shown on the device information screen: the config ID
 * or one of two custom fields. SetOption chooses the field, fills the title and description from
 * application resources and pre-fills the text from InformationAboutOcrViewModel. SaveConfigId
 * writes the text to the device through the device handler, calls Awake on that information view
 * and closes the popup, while both close commands only hide it. Because the constructor runs
 * Initialize, commands and dependencies are ready as soon as the object exists.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels
{
    public class EditConfigIdViewModel : BaseViewModel, INotifyPropertyChanged
    {
        #region Variable Declarations
        private string _configId;
        private IDeviceHandler _deviceHandler;
        private MainWindowViewModel _mainWindowViewModel;
        private InformationAboutOcrViewModel _informationAboutOCRViewModel;
        private ICommand _closeFromOkCommand;
        private ICommand _closeFromXCommand;
        private ICommand _saveCommand;
        /// <summary>
        /// Key chosen by SetOption and null until then; the same key drives both the text shown and
        /// the device call made on save.
        /// </summary>
        private string _whatDoYouWantToEdit;
        private string _title;
        private string _description;
        #endregion

        #region Properties

        public ICommand CloseFromOkCommand
        {
            get { return _closeFromOkCommand; }
            set
            {
                _closeFromOkCommand = value;
                OnPropertyChanged(nameof(CloseFromOkCommand));
            }
        }

        public ICommand CloseFromXCommand
        {
            get { return _closeFromXCommand; }
            set
            {
                _closeFromXCommand = value;
                OnPropertyChanged(nameof(CloseFromXCommand));
            }
        }

        public ICommand SaveCommand
        {
            get { return _saveCommand; }
            set
            {
                _saveCommand = value;
                OnPropertyChanged(nameof(SaveCommand));
            }
        }

        /// <summary>
        /// Holds the edited text for whichever field is selected, not only the config ID.
        /// </summary>
        public string ConfigId
        {
            get { return _configId; }
            set
            {
                _configId = value;
                OnPropertyChanged(nameof(ConfigId));
            }
        }

        public string TitleText
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(TitleText));
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
        #endregion
        #region Constructor
        public EditConfigIdViewModel()
        {
            Initialize();
        }
        #endregion

        #region UI MVVM
        public override string Name => "EditConfigIdViewModel";

        public override string Title => "EditConfigIdViewModel";
        public override void Awake()
        {
        }

        /// <summary>
        /// Builds the commands and resolves the services; calling it again rebuilds the commands
        /// and resolves the services again.
        /// </summary>
        public override void Initialize()
        {
            CloseFromOkCommand = new RelayCommand(x => ClosePopUp());
            CloseFromXCommand = new RelayCommand(x => ClosePopUp());
            SaveCommand = new RelayCommand(x => SaveConfigId());

            var ServiceProvider = DependencyInjection.ServiceProvider;

            _deviceHandler = ServiceProvider.GetRequiredService<IDeviceHandler>();
            _mainWindowViewModel = ServiceProvider.GetRequiredService<MainWindowViewModel>();
            _informationAboutOCRViewModel = ServiceProvider.GetRequiredService<InformationAboutOcrViewModel>();
        }

        public override void OnExit()
        {
        }
        #endregion

        #region Methods
        private void ClosePopUp()
        {
            _mainWindowViewModel.ChangePopUpVisibility(null);
        }
        /// <summary>
        /// With an unknown or unset key no device call is made, but Awake on the information view
        /// still runs and the popup still closes. The CustomField2 entry is written through
        /// SetLastCommissiong. Awake is called only after the write.
        /// </summary>
        private void SaveConfigId()
        {
            switch (_whatDoYouWantToEdit)
            {
                case "ConfigID":
                    _deviceHandler.SetConfigId(ConfigId);
                    break;

                case "CustomField1":
                    _deviceHandler.SetCustomField1(ConfigId);
                    break;

                case "CustomField2":
                    _deviceHandler.SetLastCommissiong(ConfigId);
                    break;
            }
            _informationAboutOCRViewModel.Awake();
            _mainWindowViewModel.ChangePopUpVisibility(null);
        }

        /// <summary>
        /// Example: SetOption("CustomField1") sets the CustomField1 title, the current CustomField1
        /// text from the information view and its description; "ConfigID" uses the product code ID
        /// and an empty description. Any other string is still stored but leaves the displayed
        /// texts unchanged, so a later save writes nothing.
        /// </summary>
        public void SetOption(string option)
        {
            _whatDoYouWantToEdit = option;
            switch (_whatDoYouWantToEdit)
            {
                case "ConfigID":
                    TitleText = (Application.Current.FindResource("EditConfigID")).ToString();
                    ConfigId = _informationAboutOCRViewModel.ProductCodeId;
                    Description = "";
                    break;

                case "CustomField1":
                    TitleText = (Application.Current.FindResource("CustomField1")).ToString();
                    ConfigId = _informationAboutOCRViewModel.CustomField1;
                    Description = (Application.Current.FindResource("DescriptionCustomField1")).ToString();
                    break;

                case "CustomField2":
                    TitleText = (Application.Current.FindResource("CustomField2")).ToString();
                    ConfigId = _informationAboutOCRViewModel.CustomField2;
                    Description = (Application.Current.FindResource("DescriptionCustomField2")).ToString();
                    break;
            }
        }
        #endregion
    }
}
