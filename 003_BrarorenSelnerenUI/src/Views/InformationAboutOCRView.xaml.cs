namespace Braroren.Selneren.UI.Views
{
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;

    /// <summary>
    /// Interaction logic for InformationAboutOCRView.xaml.
    /// </summary>
    public partial class InformationAboutOCRView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InformationAboutOCRView" /> class.
        /// </summary>
        public InformationAboutOCRView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Copy the link on Clipboard from the link on window in this case Product Code ID link.
        /// </summary>
        /// <param name="sender">object source of the event.</param>
        /// <param name="e">event arguments.</param>
        private void CopyLink_Click(object sender, RoutedEventArgs e)
        {
            // Copies the shown text as it stands; an empty field puts an empty string on the
            // clipboard.
            Clipboard.SetText(this.ProductCodeId.Text);
        }

        /// <summary>
        /// Copy the link on Clipboard from the link on window in this case Custom Field Level 2 link.
        /// </summary>
        /// <param name="sender">object source of the event.</param>
        /// <param name="e">event arguments.</param>
        private void CopyCustomField2_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(this.CustomField2.Text);
        }

        /// <summary>
        /// Copy the link on Clipboard from the link on window in this case Custom Field Level 1 link.
        /// </summary>
        /// <param name="sender">object source of the event.</param>
        /// <param name="e">event arguments.</param>
        private void CopyCustomField1_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(this.CustomField1.Text);
        }
        
        /// <summary>
        /// Opens the hyperlink target in the system's default handler instead of navigating inside
        /// the control.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute must be true on .NET Core, where it defaults to false, otherwise a
            // URL cannot be started as a process.
            Process.Start(new ProcessStartInfo
            { 
                UseShellExecute = true,
                FileName = e.Uri.AbsoluteUri
            });
            // Marks the event handled so WPF does not also try to navigate the hyperlink itself.
            e.Handled = true;
        }
    }
}
