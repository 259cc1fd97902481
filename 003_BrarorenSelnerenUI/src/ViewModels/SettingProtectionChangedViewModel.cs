/*
 * Holds the warning text for the pop-up shown when a protection setting has changed. Initialize
 * fills WarningText from the application resource "SettingProtectionChanged", while SetWarningText
 * lets a caller supply other text; whichever runs last decides the text.
 */
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.Interfaces.Providers;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SettingProtectionChangedViewModel : BaseViewModel
    {
        private string _warningText;

        public string WarningText
        {
            get => _warningText;
            set => _warningText = value;
        }

        public SettingProtectionChangedViewModel()
        {

        }

        public void SetWarningText(string text)
        {
            WarningText = text;
        }

        public override string Name { get => "SettingProtectionChangedViewModel"; }
        public override string Title { get => "SettingProtectionChangedViewModel"; }

        public override void Awake()
        {
            
        }

        public override void Initialize()
        {
            // FindResource searches the application resources and throws if the key is absent.
            WarningText = Application.Current.FindResource("SettingProtectionChanged").ToString();
        }

        public override void OnExit()
        {
            
        }
    }
}
