/*
 * Code-behind that applies language changes requested by ChangeLanguageViewModel through
 * LanguageSelection. At construction it also reapplies any language already stored in
 * ConstantsProperties.SelectedLanguage.
 */
namespace Braroren.Selneren.UI.Views
{
    using System.Windows.Controls;
    using Braroren.Selneren.Common.Constants;
    using Braroren.Selneren.UI.Helpers;
    using Braroren.Selneren.UI.ViewModels;

    /// <summary>
    /// Interaction logic for ChangeLanguage.xaml.
    /// </summary>
    public partial class ChangeLanguage : UserControl
    {
        public ChangeLanguage()
        {
            // The DataContext is read only after InitializeComponent, and the cast below expects a
            // ChangeLanguageViewModel there; any other DataContext makes the constructor throw.
            this.InitializeComponent();
            ((ChangeLanguageViewModel)this.DataContext).ChangeLanguage += (s, e) =>
            {
                this.ChangeLanguageEvent(e);
            };

            if (!string.IsNullOrEmpty(ConstantsProperties.SelectedLanguage))
            {
                LanguageSelection.SetLanguage(ConstantsProperties.SelectedLanguage);
            }
        }

        /// <summary>
        /// Applies the language chosen in the view model.
        /// </summary>
        /// <param name="e">The language change event arg.</param>
        private void ChangeLanguageEvent(System.EventArgs e)
        {
            // A null e gets through the cast and is then skipped by the check below. Any EventArgs
            // of another type makes the cast throw.
            ChangeLanguageEventArgs eventArgs = (ChangeLanguageEventArgs)e;
            if (eventArgs != null)
            {
                LanguageSelection.SetLanguage(eventArgs.SelectedLanguage);
            }
        }
    }
}
