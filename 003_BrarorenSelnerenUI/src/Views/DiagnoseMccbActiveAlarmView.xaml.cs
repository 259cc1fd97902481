namespace Braroren.Selneren.UI.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Common;

    public partial class DiagnoseMccbActiveAlarmView : UserControl
    {
        public DiagnoseMccbActiveAlarmView()
        {
            this.InitializeComponent();
        }

        void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            this.SetScrollUpButtonVisibility(scrollViewer);
        }

        /// <summary>
        /// Fired when the button is clicked
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A DataGrid's first visual child is its Border, whose Child is the ScrollViewer.
            // GetChild throws if the template has not been applied yet.
            if (VisualTreeHelper.GetChild(this.DataGrid, 0) is Decorator decorator)
            {
                (decorator.Child as ScrollViewer).ScrollToTop();
            }
        }

        /// <summary>
        /// Fired when the grid data is loaded
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (VisualTreeHelper.GetChild(this.DataGrid, 0) is Decorator decorator)
            {
                var scrollViewer = decorator.Child as ScrollViewer;
                // The handler is attached on each Loaded event, so loading the view again adds
                // another subscription.
                scrollViewer.ScrollChanged += new ScrollChangedEventHandler(this.ScrollViewer_ScrollChanged);
                this.SetScrollUpButtonVisibility(scrollViewer);
            }
        }

        /// <summary>
        /// Sets the scroll up button visibility
        /// </summary>
        /// <param name="scrollViewer">The scroll viewer to verify if the scroll up button it's
        /// visible or not
        /// </param>
        private void SetScrollUpButtonVisibility(ScrollViewer scrollViewer)
        {
            // Avoids the "float layout problem"
            bool contentFitsIntoVisibleArea = Utils.IsDoubleEquals(scrollViewer.VerticalOffset, 0);

            // If the content fits into the visible area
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
            // Focus is deferred to Input priority so that it is applied after the mouse click on
            // the panel is fully handled.
            this.Dispatcher.BeginInvoke(
                new System.Action(() =>
                {
                    this.Keyword.Focus();
                    System.Windows.Input.Keyboard.Focus(this.Keyword);
                }),
                System.Windows.Threading.DispatcherPriority.Input);
        }
    }
}
