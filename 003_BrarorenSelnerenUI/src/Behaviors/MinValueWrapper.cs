/*
 * Holds the lower bound read by MinimumValidationRule as a bindable decimal dependency property;
 * its default, decimal.MinValue, lets every parseable value pass.
 */
using System.Windows;

namespace Braroren.Selneren.UI.Behaviors
{
    public class MinValueWrapper : DependencyObject
    {
        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register("Min", typeof(decimal), typeof(MinValueWrapper), new FrameworkPropertyMetadata(decimal.MinValue));

        public decimal Min
        {
            get { return (decimal)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }
    }
}
