/*
 * Code-behind for an active-alarm diagnostics view built like DiagnoseBasicView, without the CSV
 * export. After the DataGrid loads, its inner ScrollViewer is found via the first visual child and
 * subscribed, so each scroll shows or hides the scroll-up button, which scrolls that viewer back
 * to the top. Clicking the keyword dock panel moves focus to Keyword through the dispatcher.
 */
using System;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Braroren.Selneren.Bll;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Helpers;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for DiagnoseEnergyActiveAlarmView.xaml
    /// </summary>
    public partial class DiagnoseEnergyActiveAlarmView : UserControl
    {
        public DiagnoseEnergyActiveAlarmView()
        {
            InitializeComponent();

            // Only sets the month each calendar first shows; the selected dates stay unset.
            datepickerFrom.DisplayDate = DateTime.Now;
            datepickerTo.DisplayDate = DateTime.Now;
        }


        /// <summary>
        /// Subscribed in DataGrid_Loaded; keeps the scroll-up button in step with every offset
        /// change.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;

            SetScrollUpButtonVisibility(scrollViewer);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // get the ScrillViewer inside the List if exists and scroll up
            var decorator = VisualTreeHelper.GetChild(DataGrid, 0) as Decorator;

            (decorator?.Child as ScrollViewer)?.ScrollToTop();
        }

        /// <summary>
        /// Needs the template to be applied, hence Loaded; with no Decorator as first child, it
        /// returns without hooking scrolling.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Get the decorator inside the list
            var decorator = VisualTreeHelper.GetChild(DataGrid, 0) as Decorator;

            if (decorator == null)
                return;

            // Get the scrollviewer inside the decorator
            var scrollViewer = decorator.Child as ScrollViewer;
            // register for change events
            scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;

            // Set the scroll buttons visibility
            SetScrollUpButtonVisibility(scrollViewer);
        }

        private void SetScrollUpButtonVisibility(ScrollViewer scrollViewer)
        {
            // A top offset of 0 hides the button; any other offset shows it.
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
            // Deferring at Input priority lets the mouse-down finish before Keyword takes logical
            // and keyboard focus.
            Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Input,
                    new Action(delegate
                    {
                        Keyword.Focus();   // Set Logical Focus
                        Keyboard.Focus(Keyword); // Set Keyboard Focus
                    }));
        }

    }
}
