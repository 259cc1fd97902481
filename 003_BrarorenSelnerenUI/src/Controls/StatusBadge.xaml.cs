/*
 * Code-behind for a user control that exposes a TestStepStatusEnum status and a badge height and
 * width as dependency properties, so XAML can set or bind them.
 */
using Braroren.Selneren.UI.DTOs;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Controls
{
    /// <summary>
    /// Interaction logic for StatusBadge.xaml
    /// </summary>
    public partial class StatusBadge : UserControl
    {
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(TestStepStatusEnum), typeof(StatusBadge));

        /// <summary>
        /// The registered names BadgeHeigh and BadgeWidtht match the CLR wrapper properties below,
        /// which XAML uses when it sets them.
        /// </summary>
        public static readonly DependencyProperty BadgeHeightProperty =
            DependencyProperty.Register("BadgeHeigh", typeof(double), typeof(StatusBadge));

        public static readonly DependencyProperty BadgeWidthtProperty =
           DependencyProperty.Register("BadgeWidtht", typeof(double), typeof(StatusBadge));

        public StatusBadge()
        {
            InitializeComponent();

            // The DataContext is set on LayoutRoot rather than on the control itself. Inner XAML
            // can then bind to these properties, while the control keeps the DataContext it
            // inherits from its parent for bindings that users place on it.
            LayoutRoot.DataContext = this;
        }

        public TestStepStatusEnum Status
        {
            get { return (TestStepStatusEnum)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        public double BadgeHeigh
        {
            get { return (double)GetValue(BadgeHeightProperty); }
            set { SetValue(BadgeHeightProperty, value); }
        }

        public double BadgeWidtht
        {
            get { return (double)GetValue(BadgeWidthtProperty); }
            set { SetValue(BadgeWidthtProperty, value); }
        }
    }
}
