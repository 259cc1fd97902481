using System.Windows;

namespace Braroren.Selneren.UI.Behaviors
{
    /// <summary>
    /// Exposes a decimal as a dependency property so it can be set by binding from XAML; it reads
    /// as one until a value is set.
    /// </summary>
    public class MultipleValueWrapper : DependencyObject
    {
        public static readonly DependencyProperty MultipleProperty = DependencyProperty.Register( // use static Type name to access 
                                 "Multiple",               // registering name
                                 typeof(decimal),        // type of the property
                                 typeof(MultipleValueWrapper),        // type of the owner
                                 // some meta data
                                 new FrameworkPropertyMetadata(decimal.One));
        
        public decimal Multiple
        {
            get => (decimal)GetValue(MultipleProperty);
            set => SetValue(MultipleProperty, value);
        }
    }
}
