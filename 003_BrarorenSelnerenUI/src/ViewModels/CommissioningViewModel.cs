/*
 * Starts commissioning from a project file. LoadFile lets the user pick a .txt or .json file and
 * parses it through the CommisioningProjectViewModel from the service provider. On success it
 * records the path and shows a warning pop-up; on any exception it logs and shows an
 * unsupported-file pop-up. On entry, Initialize skips the file step when the selected project
 * still has products that are not finalised: it re-reads the stored path and jumps to the project
 * location page. Cancel and learn-more hand control to the main window model.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.DTOs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using NLog;

namespace Braroren.Selneren.UI.ViewModels
{
    public class CommissioningViewModel : BaseViewModel
    {
        private ICommand _loadFileCommand;
        private ICommand _cancelCommand;
        private ICommand _learnMoreCommand;
        private string _selectedDocumentPath;
        private MainWindowViewModel _mainWindowViewModel;
        private readonly IServiceProvider _serviceProvider;

        public CommissioningViewModel()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();

            LoadFileCommand = new RelayCommand(x => { LoadFile(); });
            CancelCommand = new RelayCommand(x => { CancelClick(); });
            LearnMoreCommand = new RelayCommand(x => { LearnMoreClick(); });
        }

        public override string Name => "CommissioningViewModel";
        public override string Title => "CommissioningViewModel";

        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set
            {
                _cancelCommand = value;
                OnPropertyChanged("CancelCommand");
            }
        }

        public ICommand LoadFileCommand
        {
            get => _loadFileCommand;
            set
            {
                _loadFileCommand = value;
                OnPropertyChanged("LoadFileCommand");
            }
        }
        public ICommand LearnMoreCommand
        {
            get => _learnMoreCommand;
            set
            {
                _learnMoreCommand = value;
                OnPropertyChanged("LearnMoreCommand");
            }
        }

        /// <summary>
        /// Every pop-up and navigation call on this page goes through this model, so replacing it
        /// redirects all later calls.
        /// </summary>
        public MainWindowViewModel MainModel
        {
            get => _mainWindowViewModel;
            set
            {
                _mainWindowViewModel = value;
                OnPropertyChanged(nameof(MainModel));
            }
        }

        /// <summary>
        /// Any is false for an empty product list, so such a project stays on this page. A product
        /// with no status, or a status other than Finalised, counts as pending. The file is re-read
        /// from this instance's SelectedDocumentPath. If ReadFile throws, the error is logged and
        /// navigation is skipped, because navigation comes after the read.
        /// </summary>
        public override void Initialize()
        {
            if (ConstantsProperties.SelectedBrarorenCadProject != null)
            {
                if (ConstantsProperties.SelectedBrarorenCadProject.ProductInformations
                    .Any(item =>
                    {
                        var co = item.CommissionedStatus;
                        return co == null || co.Status != CommissioningStatusEnum.Finalised;
                    }))
                {
                    // go to project location right away if there are still devices to be commissioned
                    try
                    {
                        var brarorenCad = _serviceProvider.GetRequiredService<CommisioningProjectViewModel>();
                        brarorenCad.ReadFile(SelectedDocumentPath);
                        NavigateEvent.Invoke(MainViewSectionType.CommissioningProjectLocationPage);
                    }
                    catch (Exception e)
                    {
                        LogManager.GetCurrentClassLogger().Error(e);
                    }
                }
            }
        }

        public string SelectedDocumentPath
        {
            get => _selectedDocumentPath;
            set
            {
                _selectedDocumentPath = value;
                OnPropertyChanged("SelectedDocumentPath");
            }
        }

        /// <summary>
        /// ShowDialog returns a nullable bool, and only true continues, so cancelling the dialog
        /// does nothing. The path is stored only after ReadFile succeeds, so a rejected file leaves
        /// the previous path in place. The filter label names text documents but also accepts
        /// .json.
        /// </summary>
        private void LoadFile()
        {
            var openFileDialog = new OpenFileDialog
            {
                DefaultExt = ".txt",
                Filter = "Text documents (.txt)|*.txt;*.json"
            };
            var result = openFileDialog.ShowDialog();
            if (result == true)
            {
                var brarorenCad = _serviceProvider.GetRequiredService<CommisioningProjectViewModel>();
                try
                {
                    brarorenCad.ReadFile(openFileDialog.FileName);
                    SelectedDocumentPath = openFileDialog.FileName;
                    ShowAttentionFilePopup();
                }
                catch (Exception e)
                {
                    // Any exception from ReadFile, from storing the path or from the warning
                    // pop-up ends here. The unsupported-file pop-up is shown instead of the
                    // warning.
                    LogManager.GetCurrentClassLogger().Error(e);
                    _mainWindowViewModel.ChangePopUp(new UnsupportedCommissioningFileViewViewModel(NavigateEvent),
                        true, true);
                    _mainWindowViewModel.ChangePopUpVisibility(null);
                }
            }
        }

        private void ShowAttentionFilePopup()
        {
            _mainWindowViewModel.ChangePopUp(new SetupWarningViewModel(NavigateEvent), true, true);
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        private void CancelClick()
        {
            _mainWindowViewModel.DevicePreviewClick();
        }

        private void LearnMoreClick()
        {
            // The flag is set before HelpClick, so it is already true during that call.
            ConstantsProperties.ShouldDisplayChapter7 = true;
            _mainWindowViewModel.HelpClick();
        }


        public override void Awake()
        {
        }

        public override void OnExit()
        {
        }
    }
}
