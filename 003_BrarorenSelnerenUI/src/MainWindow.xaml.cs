/*
 * Code-behind for the main window, doing two jobs: it hooks Win32 messages to control how the
 * window maximizes, and it runs a side menu that expands on hover. When the pointer enters the
 * menu panel, a stopwatch and a dispatcher timer start. After a 500 ms delay the timer widens the
 * menu, shows the button labels, then fades opacity from 0.75 up to 1 over 150 ms. Leaving the
 * panel or clicking a menu button collapses the menu and cancels any pending expand. The
 * _bIsMenuCollapsed flag and a null or non-null _stopwatch together record which phase the menu is
 * in.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Braroren.Selneren.UI.Behaviors;
using Braroren.Selneren.UI.ViewModels;
using System.Diagnostics;

namespace Braroren.Selneren.UI
{
    public partial class MainWindow
    {
        /// <summary>
        /// Interval is one tick (100 ns), so Tick fires as often as the dispatcher allows; elapsed
        /// time is read from _stopwatch, not from counting ticks.
        /// </summary>
        readonly System.Windows.Threading.DispatcherTimer timer;

        const double ConstantMenuWidthCollapsed = 100;
        const double ConstantMenuWidthExpanded = 300;
        const int ConstantTimeWaitToExpandMenu = 500;
        const int ConstantTimeMenuFading = 150;
        const double ConstantMenuOpacityStart = 0.75;

        bool _bIsMenuCollapsed;
        /// <summary>
        /// Null means no expand cycle is running; PrepareMenuForExpand starts a cycle only while
        /// this is null.
        /// </summary>
        Stopwatch _stopwatch;

        public MainWindow(MainWindowViewModel mainWindowViewModel)
        {
            // Set before InitializeComponent, so XAML bindings see the view model as soon as they
            // are created.
            DataContext = mainWindowViewModel;
            InitializeComponent();

            SourceInitialized += (snd, arg) =>
            {
                // The native handle exists only once SourceInitialized fires; the hook is added
                // before maximizing so WindowProc sees the messages that the resize causes.
                HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)?.AddHook(WindowProc);
                WindowState = WindowState.Maximized;
            };

            StateChanged += MainWindow_StateChanged;

            mainWindowViewModel.CloseRequest += (s, e) => Close();

            timer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = new TimeSpan(1)
            };
            timer.Tick += Timer_Tick;

            // Labels start hidden to match the collapsed width and the flag set below.
            MakeButtonTextHidden();

            _bIsMenuCollapsed = true;
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            var timeElapsedFromStart = _stopwatch.ElapsedMilliseconds;

            // Before 500 ms the tick does nothing, so a brief pass over the panel never expands
            // the menu.
            if (timeElapsedFromStart >= ConstantTimeWaitToExpandMenu)
            {
                // First tick after the delay only expands the menu and returns; fading starts on
                // later ticks.
                if (_bIsMenuCollapsed)
                {
                    Meniu.Width = ConstantMenuWidthExpanded;
                    Meniu.Opacity = ConstantMenuOpacityStart;
                    MakeButtonTextVisible();
                    _bIsMenuCollapsed = false;
                    return;
                }

                if (timeElapsedFromStart <= ConstantTimeMenuFading + ConstantTimeWaitToExpandMenu)
                {
                    // Linear ramp from 0.75 to 1; e.g. at 575 ms: 0.75 + 75 × 0.25 / 150 = 0.875.
                    Meniu.Opacity = ConstantMenuOpacityStart + (timeElapsedFromStart - ConstantTimeWaitToExpandMenu) * (1 - ConstantMenuOpacityStart) / ConstantTimeMenuFading;
                    return;
                }

                // Past 650 ms the fade ends and the cycle is torn down; a new one can start only
                // after CollapseMenu sets the flag back.
                Meniu.Opacity = 1;
                timer.Stop();
                _stopwatch = null;
            }
        }

        void MainWindow_StateChanged(object sender, EventArgs e) { }

        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_GETMINMAXINFO = 0x0024;
            const int WM_WINDOWPOSCHANGING = 0x0046;

            if (msg == WM_GETMINMAXINFO)
            {
                // Passes MinWidth and MinHeight truncated to int, and marks the message handled.
                FullScreenNative.WmGetMinMaxInfo(hwnd, lParam, (int)MinWidth, (int)MinHeight);
                handled = true;
            }

            // Handled is set whether or not the window is maximized; while maximized, the state is
            // assigned again.
            if (msg == WM_WINDOWPOSCHANGING)
            {
                if (WindowState == WindowState.Maximized)
                {
                    WindowState = WindowState.Maximized;
                }

                handled = true;
            }

            return IntPtr.Zero;
        }

        void StackPanel_MouseEnter(object sender, MouseEventArgs e) => PrepareMenuForExpand();

        void StackPanel_MouseLeave(object sender, MouseEventArgs e) => CollapseMenu();

        void PrepareMenuForExpand()
        {
            // Without this guard, repeated MouseEnter events would restart the stopwatch and the
            // delay.
            if (_bIsMenuCollapsed && _stopwatch == null)
            {
                _stopwatch = new Stopwatch();
                _stopwatch.Start();
                timer.Start();
            }
        }

        void CollapseMenu()
        {
            if (!_bIsMenuCollapsed)
            {
                Meniu.Width = ConstantMenuWidthCollapsed;
                Meniu.Opacity = 1;
                MakeButtonTextHidden();
                _bIsMenuCollapsed = true;
            }

            // Runs even when already collapsed, so leaving within 500 ms cancels the pending
            // expand.
            timer.Stop();
            _stopwatch = null;
        }

        /// <summary>
        /// Every navigation click handler here only collapses the menu.
        /// </summary>
        void CommissioningClick(object sender, RoutedEventArgs e)
        {
            CollapseMenu();
        }

        void SettingsClick(object sender, RoutedEventArgs e)
        {
            CollapseMenu();
        }

        void TestingClick(object sender, RoutedEventArgs e)
        {
            CollapseMenu();
        }

        void AnalysisClick(object sender, RoutedEventArgs e)
        {
            CollapseMenu();
        }

        void CommandsClick(object sender, RoutedEventArgs e)
        {
            CollapseMenu();
        }

        void MaintenanceClick(object sender, RoutedEventArgs e)
        {
            CollapseMenu();
        }

        void DevicePreviewClick(object sender, RoutedEventArgs e)
        {
            CollapseMenu();
        }

        /// <summary>
        /// Collapsed rather than Hidden, so the labels take no layout space in the 100-wide menu.
        /// </summary>
        private void MakeButtonTextHidden()
        {
            DevicePreviewTextblock.Visibility = Visibility.Collapsed;
            CommissioningTextBlock.Visibility = Visibility.Collapsed;
            TestingTextBlock.Visibility = Visibility.Collapsed;
            AnalysisTextBlock.Visibility = Visibility.Collapsed;
            SettingsTextBlock.Visibility = Visibility.Collapsed;
            CommandsTextBlock.Visibility = Visibility.Collapsed;
            MaintenanceTextBlock.Visibility = Visibility.Collapsed;
            UserTextBlock.Visibility = Visibility.Collapsed;
            HelpTextBlock.Visibility = Visibility.Collapsed;
        }

        private void MakeButtonTextVisible()
        {
            DevicePreviewTextblock.Visibility = Visibility.Visible;
            CommissioningTextBlock.Visibility = Visibility.Visible;
            TestingTextBlock.Visibility = Visibility.Visible;
            AnalysisTextBlock.Visibility = Visibility.Visible;
            SettingsTextBlock.Visibility = Visibility.Visible;
            CommandsTextBlock.Visibility = Visibility.Visible;
            MaintenanceTextBlock.Visibility = Visibility.Visible;
            UserTextBlock.Visibility = Visibility.Visible;
            HelpTextBlock.Visibility = Visibility.Visible;
        }
    }
}
