using System.Windows;

namespace Braroren.Selneren.UI.Behaviors
{
    /// <summary>
    /// Bindable pickup threshold. decimal.MaxValue marks it unset, which
    /// PickupDropoutValidationRule uses to tell which threshold is being typed.
    /// </summary>
    public class PickupValueWrapper : DependencyObject
    {
        private const decimal DefaultNotSet = decimal.MaxValue;

        public static readonly DependencyProperty PickupValue = DependencyProperty.Register( // use static Type name to access 
            "Pickup",               // registering name
            typeof(decimal),        // type of the property
            typeof(PickupValueWrapper),        // type of the owner
            // some meta data
            new FrameworkPropertyMetadata(DefaultNotSet));
        
        public decimal Pickup
        {
            get => (decimal)GetValue(PickupValue);
            set => SetValue(PickupValue, value);
        }
    }
}
