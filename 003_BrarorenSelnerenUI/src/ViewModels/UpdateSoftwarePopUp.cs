/*
 * Runs an update-notice popup inside the main window. Initialize gets the latest version info from
 * IDataService.SoftwareUpdateProcess and fills the title and message. If there is no info or its
 * message is empty, it calls ChangePopUpVisibility at once. Confirm opens the version link when it
 * is http or https, deletes DataService.UpdateFile, and calls ChangePopUpVisibility. Cancel does
 * the same without opening a link. lastVersion is shared between Initialize and ConfirmClick.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Implementations.Updater;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;

namespace Braroren.Selneren.UI.ViewModels
{
    public class UpdateSoftwarePopUp : BaseViewModel
    {
        private readonly MainWindowViewModel? _mainWindowViewModel;
        /// <summary>
        /// Set only by Initialize, so it is null until then and Confirm does nothing before that
        /// call.
        /// </summary>
        private UpdateFileSerializable lastVersion;
        private readonly IDataService _dataService;
        private ICommand _confirmCommand;
        private ICommand _cancelCommand;
        private string _titleText;
        private string _messageText;
        
        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set
            {
                _cancelCommand = value;
                OnPropertyChanged("CancelCommand");
            }
        }
        public ICommand ConfirmCommand
        {
            get => _confirmCommand;
            set
            {
                _confirmCommand = value;
                OnPropertyChanged("ConfirmCommand");
            }
        }
        
        public string TitleText
        {
            get => _titleText;
            set
            {
                _titleText = value;
                OnPropertyChanged("TitleText");
            }
        }
        
        public string MessageText
        {
            get => _messageText;
            set
            {
                _messageText = value;
                OnPropertyChanged("MessageText");
            }
        }

        public override string Name => "UpdateSoftwarePopUp";
        public override string Title => "UpdateSoftwarePopUp";

        public UpdateSoftwarePopUp()
        {
            CancelCommand = new RelayCommand(x => { CancelButtonClick(); });
            ConfirmCommand = new RelayCommand(x => { ConfirmClick(); });

            var serviceProvider = DependencyInjection.ServiceProvider;
            // Unlike the trip pages, no ?. is used here, so a null provider throws during
            // construction.
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _dataService = serviceProvider.GetRequiredService<IDataService>();
        }

        private void CancelButtonClick()
        {
            // Cancel removes the update file just as Confirm does, so either answer clears it.
            if (File.Exists(DataService.UpdateFile))
            {
                File.Delete(DataService.UpdateFile);
            }
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        private void ConfirmClick()
        {
            // With no version loaded, Confirm neither deletes the file nor changes popup
            // visibility.
            if (lastVersion != null)
            {
                // A link that is not http or https is skipped, but the file is still deleted and
                // the popup visibility still changes.
                if (IsWebLink(lastVersion.Link))
                {
                    // UseShellExecute true lets the operating system open the URL with its default
                    // handler. Without it, starting a URL as a process fails on .NET Core.
                    Process.Start(new ProcessStartInfo
                    {
                        UseShellExecute = true,
                        FileName = lastVersion.Link
                    });
                }

                if (File.Exists(DataService.UpdateFile))
                {
                    File.Delete(DataService.UpdateFile);
                }
                _mainWindowViewModel.ChangePopUpVisibility();
            }
        }

        private static bool IsWebLink(string link)
        {
            return Uri.TryCreate(link, UriKind.Absolute, out var uri)
                   && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
        }
        
        public override void Awake()
        {
        }
        
        public override void Initialize()
        {
            lastVersion = _dataService.SoftwareUpdateProcess();
            // Only the message is checked, so a version with a message but an empty title still
            // shows.
            if (lastVersion != null && !String.IsNullOrEmpty(lastVersion.Message))
            {
                TitleText = lastVersion.Title;
                MessageText = lastVersion.Message;
            }
            else
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }
        }
        
        public override void OnExit()
        {
        }
    }
}
