/*
 * Code-behind for a WPF view that lists events in a DataGrid, with a scroll-to-top button, a
 * keyword box and a link that exports the grid to CSV. When the grid loads, the code finds the
 * grid's own ScrollViewer and listens to its ScrollChanged event, so the button is shown or hidden
 * after every scroll. The export reads the grid's default collection view, so it writes the rows
 * as the view presents them, and builds localized CSV text from application resources.
 */
namespace Braroren.Selneren.UI.Views
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using Common.Constants;
    using DTOs;
    using Microsoft.Win32;
    using Common;

    /// <summary>
    /// Interaction logic for DiagnoseEnergyHistoryView.xaml
    /// </summary>
    public partial class DiagnoseEnergyHistoryView : UserControl
    {
        public DiagnoseEnergyHistoryView()
        {
            this.InitializeComponent();

            // DisplayDate only picks the month each calendar opens on; no date is selected.
            this.datepickerFrom.DisplayDate = DateTime.Now;
            this.datepickerTo.DisplayDate = DateTime.Now;
        }

        void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            this.SetScrollUpButtonVisibility(scrollViewer);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The DataGrid template's first visual child is a decorator wrapping the ScrollViewer;
            // if the template has another shape, the click does nothing.
            if (VisualTreeHelper.GetChild(this.DataGrid, 0) is Decorator decorator)
            {
                (decorator.Child as ScrollViewer).ScrollToTop();
            }
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (VisualTreeHelper.GetChild(this.DataGrid, 0) is Decorator decorator)
            {
                var scrollViewer = decorator.Child as ScrollViewer;
                scrollViewer.ScrollChanged += new ScrollChangedEventHandler(this.ScrollViewer_ScrollChanged);
                this.SetScrollUpButtonVisibility(scrollViewer);
            }
        }

        private void SetScrollUpButtonVisibility(ScrollViewer scrollViewer)
        {
            // The offset is compared with a tolerance rather than ==, so the button is hidden
            // whenever the grid is at the top, even when it has more rows below, and shown once it
            // is scrolled down.
            bool contentFitsIntoVisibleArea = Utils.IsDoubleEquals(scrollViewer.VerticalOffset, 0);

            if (contentFitsIntoVisibleArea == true)
            {
                this.buttonScrollUp.Visibility = Visibility.Hidden;
            }
            else
            {
                this.buttonScrollUp.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Fired when the Dockpanel Keyword is clicked with the mouse.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        private void DockpanelKeyword_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SetKeywordFocus();
        }

        /// <summary>
        /// Sets the focus to the keyword text box.
        /// </summary>
        private void SetKeywordFocus()
        {
            // Focus is queued at Input priority rather than set at once, so it is applied after
            // the current mouse-down has been handled.
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    this.Keyword.Focus();
                    Keyboard.Focus(this.Keyword);
                }),
                System.Windows.Threading.DispatcherPriority.Input);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var saveFileDialog = new SaveFileDialog
                {
                    CheckPathExists = true,
                    OverwritePrompt = true,
                    FileName = "BrarorenPowerSetupEvents.csv",
                    Filter = "CSV Files(*.csv)| *.csv"
                };

                // ShowDialog returns a nullable bool; cancelling gives false and nothing is
                // written.
                if (saveFileDialog.ShowDialog() == true)
                {
                    string fileName = saveFileDialog.FileName;
                    var values = CollectionViewSource.GetDefaultView(this.DataGrid.ItemsSource).Cast<Event>();

                    var sb = new StringBuilder();
                    // The culture's list separator is used so spreadsheets split the columns, e.g.
                    // ";" in many European cultures; "," is used when no culture is set.
                    var separator = ConstantsProperties.SystemsCulture?.TextInfo.ListSeparator ?? ",";

                    // Header labels are resource strings; a missing key makes FindResource throw,
                    // and the catch below reports it.
                    var type = Application.Current.FindResource("Type").ToString();
                    var description = Application.Current.FindResource("Description").ToString();
                    var data = Application.Current.FindResource("Data").ToString();
                    var deviceDate = Application.Current.FindResource("ProductDate").ToString();
                    var logDate = Application.Current.FindResource("Timestamp").ToString();

                    sb.AppendLine(type + separator + description + separator + data +
                                    separator + deviceDate + separator + logDate);

                    foreach (var item in values)
                    {
                        string sDescription = item.Description;
                        string sData = item.Data;

                        // The description and Data are quoted when needed, with embedded quotes
                        // doubled.
                        sDescription = DiagnoseMccbHistoryView.EscapeCsvField(sDescription, separator);
                        sData = DiagnoseMccbHistoryView.EscapeCsvField(sData, separator);

                        // The event type's name is also used as a resource key. In these custom
                        // formats "/" becomes the current culture's date separator, so 5 March at
                        // 14:07 is written "05/03/…  14:07" or "05.03.… 14:07" depending on
                        // culture.
                        sb.AppendLine(Application.Current.FindResource(item.Type.ToString()).ToString() + separator
                            + sDescription + separator + sData + separator
                            + item.Timestamp.ToString("dd/MM/yyyy HH:mm") + separator
                            + item.UserDate.ToString("dd/MM/yyyy HH:mm"));
                    }

                    // The whole text is built first and written in one call, so an earlier failure
                    // leaves no file; Encoding.UTF8 also writes a byte-order mark.
                    File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the dialog, resource lookup, the cast to Event or the write is
                // shown to the user as its message only.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
