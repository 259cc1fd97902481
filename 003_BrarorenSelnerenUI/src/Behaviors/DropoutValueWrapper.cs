/*
 * Wraps one decimal dependency property, registered under the name Dropout with default
 * decimal.MaxValue, so the value can be set through WPF data binding.
 */
using System.Windows;

namespace Braroren.Selneren.UI.Behaviors
{
    public class DropoutValueWrapper : DependencyObject
    {
        public static readonly DependencyProperty DropoutValue =
            DependencyProperty.Register("Dropout", typeof(decimal), typeof(DropoutValueWrapper), new FrameworkPropertyMetadata(decimal.MaxValue));

        public decimal Dropout
        {
            get { return (decimal)GetValue(DropoutValue); }
            set { SetValue(DropoutValue, value); }
        }
    }
}
