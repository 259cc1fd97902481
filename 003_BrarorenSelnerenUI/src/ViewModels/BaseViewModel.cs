/*
 * Common base for page view models. It provides property-change notification, the name and title,
 * the Initialize, Awake and OnExit hooks, a navigation callback, and language-change and close
 * events. Subclasses that call ChangeLanguageRequest must fill _languageMapping first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.UI.Helpers;

namespace Braroren.Selneren.UI.ViewModels
{
    public abstract class BaseViewModel : NotifyPropertyChanged, IPageViewModel
    {
        protected List<string> _languageOptions;
        protected Dictionary<string, string> _languageMapping;
        private Action<object> _navigateEvent;

        public abstract string Name { get; }
        public abstract string Title { get; }

        public event EventHandler ChangeLanguage;
        public event EventHandler CloseRequest;

        public Action<object> NavigateEvent
        {
            get
            {
                return _navigateEvent;
            }
            set
            {
                _navigateEvent = value;
            }
        }

        public virtual void SetNavigateEvent(Action<object> action)
        {
            NavigateEvent = action;
        }

        /// <summary>
        /// The default returns false and never invokes the callback.
        /// </summary>
        public virtual bool ShowExitConfirmation(Action changeViewAfterConfirmation)
        {
            return false;
        }

        /// <summary>
        /// Callers cannot await this async void method. Initialize runs on a thread-pool thread, so
        /// whatever an override touches must tolerate being used off the UI thread.
        /// </summary>
        public async void InitializeAsync()
        {
            await Task.Run(() =>
            {
                Initialize();
            });
        }

        /// <summary>
        /// The display name must be a key of _languageMapping, or the indexer throws. The global
        /// language is stored before the event fires, so handlers see the new code.
        /// </summary>
        protected void ChangeLanguageRequest(string selectedLanguage)
        {
            ConstantsProperties.SelectedLanguage = _languageMapping[selectedLanguage];
            ChangeLanguage?.Invoke(this, new ChangeLanguageEventArgs(_languageMapping[selectedLanguage]));
        }

        protected void RaiseCloseRequest()
        {
            CloseRequest?.Invoke(this, EventArgs.Empty);
        }

        public abstract void Initialize();

        public abstract void OnExit();

        public abstract void Awake();
    }
}
