/*
 * Final commissioning page. It shows the device name, the enclosure levels and a title that
 * depends on whether commissioning skipped electronic validation. Notes are written through to the
 * selected project on every edit and again on OK, back and exit. With validation, OK marks the
 * selected device Failed or Commissioned from its two test statuses, stamps the time and navigates
 * on. The report flow opens an information pop-up with GeneratePdfReport as its callback; that
 * callback shows a charge animation, builds the PDF on a background thread, then hides the pop-up.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.Helpers;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class CommissioningCompletedViewModel : BaseViewModel
    {
        private bool _isWithoutElectionicValidation;
        private string _notes;
        private readonly GeneratePdfReport _generatePdfReport;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IDataService _dataService;

        public ICommand NavigateBack { get; set; }

        public ICommand OkCommand { get; set; }

        public ICommand GenerateReportCommand { get; set; }

        public CommissioningCompletedViewModel(IGeneratePdfReportFactory generatePdfReportFactory, IDataService dataService)
        {
            // RelayCommand also takes the method group directly here, since OnNavigateBack takes
            // the command parameter.
            NavigateBack = new RelayCommand(OnNavigateBack);
            OkCommand = new RelayCommand(x => OkClicked());
            _generatePdfReport = generatePdfReportFactory.Create();
            _dataService = dataService;
            GenerateReportCommand = new RelayCommand(x => GenerateReport());

            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
        }

        private void OkClicked()
        {
            SaveNotes();

            // Without electronic validation, the device's commissioning status is left as it was.
            if (!IsWithoutElectionicValidation)
            {
                // Created on first use. The Status set just below overwrites the enum passed here
                // either way.
                if (ConstantsProperties.DeviceSelected.CommissionedStatus is null)
                {
                    ConstantsProperties.DeviceSelected.CommissionedStatus = new CommissionedStatus(CommissioningStatusEnum.Commissioned);
                }

                // Exact, case-sensitive match on "Failed". Either test failing marks the whole
                // commissioning as failed.
                if (ConstantsProperties.DeviceSelected.TripCommandStatus == "Failed" || ConstantsProperties.DeviceSelected.TripCurveTestStatus == "Failed")
                {
                    ConstantsProperties.DeviceSelected.CommissionedStatus.Status = CommissioningStatusEnum.Failed;
                }  else
                {
                    ConstantsProperties.DeviceSelected.CommissionedStatus.Status = CommissioningStatusEnum.Commissioned;
                }

                // Local time, set on every validated OK, so it is updated again if OK is pressed
                // again.
                ConstantsProperties.DeviceSelected.CommissionedStatus.LastCommissioningDate = System.DateTime.Now;
            }

            // NavigateEvent is invoked directly, so SetNavigateEvent must have been called first.
            NavigateEvent("CommissioningEnclosurePage");
        }

        public string CommissioningCompletedTitle
        {
            get
            {
                // Read from application resources on every get; FindResource throws if the key is
                // absent.
                if (!IsWithoutElectionicValidation)
                {
                    return System.Windows.Application.Current.FindResource("CommissioningCompleted").ToString();
                }
                else
                {
                    return System.Windows.Application.Current.FindResource("CommissioningCompletedWithoutElectronicCheck").ToString();
                }
            }
        }

        public void GenerateReport()
        {
            var popUp = (InformationsForReportPopupViewModel)_mainWindowViewModel.ChangePopUp(new InformationsForReportPopupViewModel(_dataService));
            // Awake runs on the new pop-up before the report callback is attached.
            popUp.Awake();
            popUp.SetGenerateReportAction(GeneratePdfReport);
            // ChangePopUpVisibility is only called when the pop-up is currently hidden.
            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }
        }

        private void GeneratePdfReport()
        {
            _mainWindowViewModel.ChangePopUp(new ChargeAnimationViewModel());
            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }
            // Not awaited: this method returns at once, and the animation stays up until the
            // background work ends.
            GenerateReportAsync();
        }


        public async Task GenerateReportAsync()
        {
            await Task.Run(() =>
            {
                // The report gets a one-item list holding the currently selected device.
                _generatePdfReport.GenerateReport(new List<DTOs.ProductInformationItem>() { ConstantsProperties.DeviceSelected});
            });
            // Checked only after generation finishes, so the animation pop-up is hidden once the
            // PDF has been built.
            if (_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }
        }

        public string CommissioningCompletedEnclosureLevels => ConstantsProperties.SelectedEnclosureLevelNames;

        /// <summary>
        /// The label is appended only when it is not blank. For example, name "A" with label "B"
        /// gives "A - B"; a blank label gives "A".
        /// </summary>
        public string CommissioningCompletedDeviceName =>
            string.IsNullOrWhiteSpace(ConstantsProperties.DeviceSelected.ProductLabel)
                ? ConstantsProperties.DeviceSelected.ProductName
                : ConstantsProperties.DeviceSelected.ProductName + " - " +
                  ConstantsProperties.DeviceSelected.ProductLabel;

        public string Notes
        {
            get
            {
                return _notes;
            }
            set
            {
                _notes = value;
                // Write-through: every edit reaches the project immediately when one is selected,
                // and is dropped otherwise.
                if (ConstantsProperties.SelectedBrarorenCadProject != null)
                {
                    ConstantsProperties.SelectedBrarorenCadProject.Notes = _notes;
                }
                OnPropertyChanged(nameof(Notes));
            }
        }

        public bool IsWithoutElectionicValidation
        {
            get
            {
                return _isWithoutElectionicValidation;
            }
            set
            {
                _isWithoutElectionicValidation = value;
                OnPropertyChanged(nameof(IsWithoutElectionicValidation));
            }
        }

        /// <summary>
        /// Notes are saved before navigating back, as on OK.
        /// </summary>
        private void OnNavigateBack(object obj)
        {
            SaveNotes();
            NavigateEvent("CommissioningNoConnectionDeviceSettingsPage");
        }

        public override string Name => nameof(CommissioningCompletedViewModel);

        public override string Title => nameof(CommissioningCompletedViewModel);

        public override void Awake()
        {

        }

        /// <summary>
        /// Repeats the setter's write-through so the last text is kept even if the setter was
        /// bypassed; without a project it does nothing.
        /// </summary>
        private void SaveNotes()
        {
            if (ConstantsProperties.SelectedBrarorenCadProject != null)
            {
                ConstantsProperties.SelectedBrarorenCadProject.Notes = _notes;
            }
        }

        /// <summary>
        /// Writes the backing field directly, so no PropertyChanged is raised for this flag or for
        /// the title.
        /// </summary>
        public void SetCommissioningType(bool isWithoutElectionicValidation)
        {
            _isWithoutElectionicValidation = isWithoutElectionicValidation;
        }

        public override void Initialize()
        {
            // Null when no project is selected; goes through the setter, which writes the value
            // straight back.
            Notes = ConstantsProperties.SelectedBrarorenCadProject?.Notes;
        }

        public override void OnExit()
        {
            SaveNotes();
        }
    }
}
