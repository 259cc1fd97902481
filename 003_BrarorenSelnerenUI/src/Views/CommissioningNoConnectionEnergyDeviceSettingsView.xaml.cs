/*
 * Code-behind for a no-connection energy settings control whose constructor only loads the XAML;
 * it defines no handlers of its own.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommissioningNoConnectionEnergyDeviceSettingsView.xaml
    /// </summary>
    public partial class CommissioningNoConnectionEnergyDeviceSettingsView : UserControl
    {
        public CommissioningNoConnectionEnergyDeviceSettingsView()
        {
            InitializeComponent();
        }
    }
}
