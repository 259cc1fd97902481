/*
 * Holds the upper bound read by MaximumValidationRule as a bindable decimal dependency property;
 * its default, decimal.MaxValue, lets every parseable value pass.
 */
using System.Windows;

namespace Braroren.Selneren.UI.Behaviors
{

    public class MaxValueWrapper : DependencyObject
    {
        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Max", typeof(decimal), typeof(MaxValueWrapper), new FrameworkPropertyMetadata(decimal.MaxValue));

        public decimal Max
        {
            get { return (decimal)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }
    }
}
