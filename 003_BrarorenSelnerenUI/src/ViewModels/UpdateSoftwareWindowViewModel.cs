/*
 * Runs a standalone update-notice window shown before the main window. The constructor takes the
 * version info and fills the title and message when the message is non-empty. Confirm and Cancel
 * both save the "don't show again" checkbox through UpdateSoftwareOption, delete the update file,
 * build and show MainWindow with a HomePageViewModel, then ask this window to close through
 * ICloseable. Confirm also opens the version link when it is http or https.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using Braroren.Selneren.Bll.Implementations.Updater;
using Braroren.Selneren.UI.Helpers;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class UpdateSoftwareWindowViewModel : BaseViewModel, ICloseable
    {
        /// <summary>
        /// Set once in the constructor and may be null. Both click handlers still work when it is
        /// null.
        /// </summary>
        private readonly UpdateFileSerializable lastVersion;
        private ICommand _confirmCommand;
        private ICommand _cancelCommand;
        private string _titleText;
        private string _messageText;
        private bool _isDontShowMeThisAgainSelected;
        
        public ICommand ConfirmCommand
        {
            get => _confirmCommand;
            set
            {
                _confirmCommand = value;
                OnPropertyChanged("ConfirmCommand");
            }
        }

        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set
            {
                _cancelCommand = value;
                OnPropertyChanged("CancelCommand");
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
        
        public bool IsDontShowMeThisAgainSelected
        {
            get => _isDontShowMeThisAgainSelected;
            set
            {
                _isDontShowMeThisAgainSelected = value;
                OnPropertyChanged("IsDontShowMeThisAgainSelected");
            }
        }
        
        public override string Name => "UpdateSoftwareWindowViewModel";
        public override string Title => "UpdateSoftwareWindowViewModel";

        public UpdateSoftwareWindowViewModel(UpdateFileSerializable existingLastVersion)
        {
            ConfirmCommand = new RelayCommand(x => { ConfirmClick(); });
            CancelCommand = new RelayCommand(x => { CancelButtonClick(); });
            lastVersion = existingLastVersion;
            
            // When the message is null or empty, TitleText and MessageText keep their null
            // defaults.
            if (lastVersion != null && !string.IsNullOrEmpty(lastVersion.Message))
            {
                TitleText = lastVersion.Title;
                MessageText = lastVersion.Message;
            }
        }

        private void ConfirmClick()
        {
            // The explicit null check on Link is redundant with IsWebLink, which also returns
            // false for null.
            if (lastVersion != null && lastVersion.Link != null && IsWebLink(lastVersion.Link))
            {
                Process.Start(new ProcessStartInfo
                {
                    UseShellExecute = true,
                    FileName = lastVersion.Link
                });
            }
            
            // The checkbox is saved on both paths, so ticking it and then cancelling also stores
            // it. If Process.Start throws above, this step and everything after it are skipped.
            UpdateSoftwareOption.SetUpdateSoftwareOption(IsDontShowMeThisAgainSelected);
            if (File.Exists(Bll.Implementations.DataService.UpdateFile))
            {
                File.Delete(Bll.Implementations.DataService.UpdateFile);
            }
            
            // The main window is shown before the close request is raised.
            LaunchMainWindow();
            RaiseCloseRequest();
        }
        
        private void CancelButtonClick()
        {
            UpdateSoftwareOption.SetUpdateSoftwareOption(IsDontShowMeThisAgainSelected);
            if (File.Exists(Bll.Implementations.DataService.UpdateFile))
            {
                File.Delete(Bll.Implementations.DataService.UpdateFile);
            }
            
            LaunchMainWindow();
            RaiseCloseRequest();
        }
        
        private static bool IsWebLink(string link)
        {
            return Uri.TryCreate(link, UriKind.Absolute, out var uri)
                   && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
        }
        
        /// <summary>
        /// Resolves the shared MainWindowViewModel, adds a new HomePageViewModel and makes it
        /// current before Show, so the window opens on the home page, then calls Awake. Each call
        /// creates another window and adds another home page to PageViewModels.
        /// </summary>
        private void LaunchMainWindow()
        {
            var serviceProvider = Common.Dependency.DependencyInjection.ServiceProvider;
            var mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            MainWindow mw = new MainWindow(mainWindowViewModel);
            HomePageViewModel homePage = new HomePageViewModel(mainWindowViewModel, true);
            
            mainWindowViewModel.PageViewModels.Add(homePage);
            mainWindowViewModel.CurrentPageViewModel = homePage;
            
            mw.Show();
            // Awake runs only after the window is shown.
            mainWindowViewModel.Awake();
        }
        
        public override void Awake()
        {
        }

        public override void Initialize()
        {
        }

        public override void OnExit()
        {
        }
    }
}
