/*
 * Code-behind for an event history grid. It keeps a scroll-to-top button visible only while the
 * grid is scrolled down from the top. It moves focus to the keyword box when its panel is clicked.
 * It exports the grid's rows to a CSV file, with localized headers, taking them as the grid's
 * default collection view presents them. DataGrid_Loaded must run first: it hooks the inner
 * ScrollViewer's ScrollChanged event, which then keeps the button state current.
 */
using Braroren.Selneren.Common;
using Braroren.Selneren.UI.DTOs;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour DiagnoseMccbHistoryView.xaml
    /// </summary>
    public partial class DiagnoseMccbHistoryView
    {
        public DiagnoseMccbHistoryView()
        {
            InitializeComponent();
            // Both date pickers open their calendars on the current month rather than whatever
            // month they would otherwise show.
            datepickerFrom.DisplayDate = DateTime.Now;
            datepickerTo.DisplayDate = DateTime.Now;
        }


        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;
            SetScrollUpButtonVisibility(scrollViewer);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The DataGrid's template root is expected to be a Decorator wrapping the
            // ScrollViewer; if the first visual child is anything else, the click does nothing.
            if (VisualTreeHelper.GetChild(DataGrid, 0) is Decorator border)
                (border.Child as ScrollViewer).ScrollToTop();
        }
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (VisualTreeHelper.GetChild(DataGrid, 0) is Decorator border)
            {
                var scrollViewer = border.Child as ScrollViewer;
                scrollViewer.ScrollChanged += new ScrollChangedEventHandler(ScrollViewer_ScrollChanged);
                // Sets the initial button state, because ScrollChanged has not fired yet when the
                // grid first loads.
                SetScrollUpButtonVisibility(scrollViewer);
            }
        }

        private void SetScrollUpButtonVisibility(ScrollViewer scrollViewer)
        {
            // Hidden rather than Collapsed keeps the button's layout space, so the grid does not
            // shift when the button appears at a nonzero offset.
            if (Common.Utils.IsDoubleEquals(scrollViewer.VerticalOffset, 0d))
                buttonScrollUp.Visibility = Visibility.Hidden;
            else
                buttonScrollUp.Visibility = Visibility.Visible;
        }

        private void DockpanelKeyword_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetKeywordFocus();
        }

        private void SetKeywordFocus()
        {
            // Focus is queued at Input priority so it runs after the current mouse-down handling
            // finishes instead of during it.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Keyword.Focus();
                Keyboard.Focus(Keyword);
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            const string filesExtension = "*.csv";

            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog()
                {
                    CheckPathExists = true,
                    OverwritePrompt = true,
                    FileName = "BrarorenPowerSetupEvents.csv",
                    Filter = $"CSV Files({filesExtension})| {filesExtension}"
                };
                bool? userClickedOk = saveFileDialog.ShowDialog();

                if (userClickedOk == true)
                {
                    string fileName = saveFileDialog.FileName;
                    // Cast throws if any item is not an Event; the catch below turns that into a
                    // message box.
                    IEnumerable<Event> events = CollectionViewSource.GetDefaultView(DataGrid.ItemsSource).Cast<Event>();
                    StringBuilder csv = new StringBuilder();
                    // A null culture falls back to a comma; a culture whose list separator is ";"
                    // produces semicolon-separated columns.
                    string separator = Common.Constants.ConstantsProperties.SystemsCulture?.TextInfo.ListSeparator ?? ",";
                    string typeHeader = Application.Current.FindResource("Type").ToString();
                    string descriptionHeader = Application.Current.FindResource("Description").ToString();
                    string dataHeader = Application.Current.FindResource("Data").ToString();
                    string productDateHeader = Application.Current.FindResource("ProductDate").ToString();
                    string timestampHeader = Application.Current.FindResource("Timestamp").ToString();

                    csv.AppendLine($"{typeHeader}{separator}{descriptionHeader}{separator}{dataHeader}{separator}{productDateHeader}{separator}{timestampHeader}");

                    foreach (Event evt in events)
                    {
                        // The type column shows the application resource keyed by the enum value's
                        // name, and a missing key throws into the catch.
                        string eventType = Application.Current.FindResource(evt.Type.ToString()).ToString();
                        string eventDescription = evt.Description;
                        string eventData = evt.Data;

                        // The description and Data are quoted when needed, with embedded quotes
                        // doubled.
                        eventDescription = EscapeCsvField(eventDescription, separator);
                        eventData = EscapeCsvField(eventData, separator);

                        csv.AppendLine($"{eventType}{separator}{eventDescription}{separator}{eventData}{separator}{evt.Timestamp.ToString("dd/MM/yyyy HH:mm")}{separator}{evt.UserDate.ToString("dd/MM/yyyy HH:mm")}");
                    }

                    // The file is written only after every row is built, so a failure earlier
                    // leaves no file behind; Encoding.UTF8 also writes a byte order mark.
                    File.WriteAllText(fileName, csv.ToString(), Encoding.UTF8);
                }
            }
            catch (Exception exception)
            {
                // Any failure, from the dialog, a resource lookup, the cast or the write, is shown
                // as its message instead of crashing the view.
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Quotes a field only when it contains the separator, a quote, CR or LF, and doubles any
        /// embedded quotes. With separator ";", a"b;c becomes "a""b;c" and abc is returned
        /// unchanged. Null is returned as null, which the interpolation writes as an empty field.
        /// </summary>
        internal static string EscapeCsvField(string value, string separator)
        {
            if (value == null || !(value.Contains(separator) || value.Contains("\"") || value.Contains("\n") || value.Contains("\r")))
                return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
