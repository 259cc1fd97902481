/*
 * Holds the title text of a delete or reset animation pop-up. SetButtonOption looks the text up in
 * the application's resources for the given option; the lifecycle hooks do nothing.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using System.Windows;

namespace Braroren.Selneren.UI.ViewModels
{
    public class DeleteAnimationViewModel : BaseViewModel
    {
        private ConfigurationResetAndEraseOption _buttonOption;

        private string _titleText;
        public string TitleText
        {
            get => _titleText;
            set
            {
                _titleText = value;
                OnPropertyChanged(nameof(TitleText));
            }
        }

        #region AbstractViewModel Implementation

        public override string Name => "DeleteAnimationViewModel";
        public override string Title => "DeleteAnimationViewModel";

        #endregion

        public DeleteAnimationViewModel()
        {
        }

        /// <summary>
        /// Each of the four handled options maps to a resource key. EraseAnimation and
        /// EraseResetCount share the same key. Any other option leaves TitleText unchanged.
        /// FindResource needs Application.Current and throws if the key is not found. Each
        /// assignment raises a change notification for TitleText.
        /// </summary>
        public void SetButtonOption(ConfigurationResetAndEraseOption buttonOption)
        {
            _buttonOption = buttonOption;

            switch (_buttonOption)
            {
                case ConfigurationResetAndEraseOption.EraseAnimation:
                    TitleText = Application.Current.FindResource("DeleteResetOfCounters").ToString();
                    break;

                case ConfigurationResetAndEraseOption.EraseAnimationButton:
                    TitleText = Application.Current.FindResource("DeleteAnimation").ToString();
                    break;

                case ConfigurationResetAndEraseOption.EraseResetCount:
                    TitleText = Application.Current.FindResource("DeleteResetOfCounters").ToString();
                    break;
                
                case ConfigurationResetAndEraseOption.FactoryReset:
                    TitleText = Application.Current.FindResource("FactoryResetDeleteAnimation").ToString();
                    break;
            }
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
