/*
 * Code-behind for a diagnostics view with a DataGrid of Event items, a Keyword element, two date
 * pickers and a scroll-to-top button. When the grid loads, its inner ScrollViewer is found through
 * the visual tree and hooked up, so every scroll updates the button's visibility, and the button
 * scrolls that same viewer back to the top. A hyperlink click exports the grid's current view to a
 * CSV file the user chooses, with localized header and type names and a culture-dependent
 * separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Braroren.Selneren.Bll;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Helpers;
using Microsoft.Win32;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for DiagnoseBasicView.xaml
    /// </summary>
    public partial class DiagnoseBasicView : UserControl
    {
        public DiagnoseBasicView()
        {
            InitializeComponent();

            // DisplayDate only picks which month each calendar opens on; no date is selected here.
            datepickerFrom.DisplayDate = DateTime.Now;
            datepickerTo.DisplayDate = DateTime.Now;
        }

        /// <summary>
        /// Runs for every scroll of the grid's inner viewer once DataGrid_Loaded has subscribed it,
        /// so the button tracks the offset live.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;

            SetScrollUpButtonVisibility(scrollViewer);
        }

        /// <summary>
        /// Same lookup as DataGrid_Loaded; each null-conditional step makes the click do nothing
        /// when the template lacks the expected Decorator/ScrollViewer pair.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // get the ScrillViewer inside the List if exists and scroll up
            var decorator = VisualTreeHelper.GetChild(DataGrid, 0) as Decorator;

            (decorator?.Child as ScrollViewer)?.ScrollToTop();
        }

        /// <summary>
        /// The ScrollViewer lives inside the DataGrid template, so it is reached via the grid's
        /// first visual child only after Loaded, when the template exists.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Get the decorator inside the list
            var decorator = VisualTreeHelper.GetChild(DataGrid, 0) as Decorator;

            // If the first child is not a Decorator, no scroll handler is attached and the button
            // keeps its XAML visibility.
            if (decorator == null)
                return;

            // Get the scrollviewer inside the decorator
            var scrollViewer = decorator.Child as ScrollViewer;
            // register for change events
            scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;

            // Set the scroll buttons visibility
            SetScrollUpButtonVisibility(scrollViewer);
        }

        /// <summary>
        /// Shared by the Loaded and ScrollChanged handlers so the initial state and every later
        /// scroll use the same rule.
        /// </summary>
        private void SetScrollUpButtonVisibility(ScrollViewer scrollViewer)
        {
            // An offset equal to 0 by Utils.IsDoubleEquals means the grid is at the top, so the
            // button is hidden; any scrolled position shows it.
            if (Utils.IsDoubleEquals(scrollViewer.VerticalOffset, 0))
                buttonScrollUp.Visibility = Visibility.Collapsed;
            else
                buttonScrollUp.Visibility = Visibility.Visible;

        }

        private void DockpanelKeyword_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetKeywordFocus();
        }

        private void SetKeywordFocus()
        {
            // Queues the focus change on the dispatcher at Input priority, so it runs after the
            // current mouse-down handling rather than inside it.
            Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Input,
                    new Action(delegate
                    {
                        Keyword.Focus();   // Set Logical Focus
                        Keyboard.Focus(Keyword); // Set Keyboard Focus
                    }));
        }

        /// <summary>
        /// Exports what the grid currently shows to a user-chosen CSV file; any exception from the
        /// dialog, resource lookups, cast or write is shown as a message box.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog
                {
                    CheckPathExists = true,
                    OverwritePrompt = true,
                    FileName = "BrarorenPowerSetupEvents.csv",
                    Filter = "CSV Files(*.csv)| *.csv"
                };

                // ShowDialog returns null or false when the user cancels, and then no file is
                // written.
                bool? result = dialog.ShowDialog();

                if (result == true)
                {
                    string fileName = dialog.FileName;

                    // The default collection view carries the sorting and filtering applied to the
                    // grid, so rows are exported in the displayed order; Cast is lazy and throws
                    // only when the loop reaches a non-Event item.
                    IEnumerable<Event> list = CollectionViewSource.GetDefaultView(DataGrid.ItemsSource).Cast<Event>();

                    StringBuilder exportString = new StringBuilder();
                    // Uses the configured culture's list separator, for example ";" for many
                    // European cultures, and falls back to "," when no culture is set.
                    string listSeparator = ConstantsProperties.SystemsCulture?.TextInfo.ListSeparator ?? ",";
                    // nameof(Type) gives the key "Type"; FindResource throws for a missing key,
                    // which lands in the catch below.
                    string type = Application.Current.FindResource(nameof(Type))?.ToString();
                    string description = Application.Current.FindResource(nameof(Event.Description))?.ToString();
                    string data = Application.Current.FindResource(nameof(Event.Data))?.ToString();
                    string productDate = Application.Current.FindResource("ProductDate")?.ToString();
                    string timestamp = Application.Current.FindResource(nameof(Event.Timestamp))?.ToString();

                    // Add csv header
                    exportString.AppendLine($"{type}{listSeparator}{description}{listSeparator}{data}{listSeparator}{productDate}{listSeparator}{timestamp}");

                    // Each row's type is localized by using the Type value's text as a resource
                    // key.
                    foreach (Event item in list)
                    {
                        // Export type
                        string eventType = Application.Current.FindResource($"{item.Type}")?.ToString();
                        // Export description
                        string eventDescription = item.Description;
                        // Export data
                        string eventData = item.Data;

                        // If localization has an list separator char, then surround the string with ""
                        if (eventDescription.Contains(listSeparator))
                            eventDescription = $"\"{eventDescription}\"";

                        // Add line
                        exportString.AppendLine(
                            $"{eventType}{listSeparator}{eventDescription}{listSeparator}{eventData}{listSeparator}{item.Timestamp:dd/MM/yyyy HH:mm}{listSeparator}{item.UserDate:dd/MM/yyyy HH:mm}");
                    }

                    // Save to file
                    System.IO.File.WriteAllText(fileName, exportString.ToString(), Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                // The user only sees the exception message; when it is thrown before WriteAllText,
                // no file is created.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
