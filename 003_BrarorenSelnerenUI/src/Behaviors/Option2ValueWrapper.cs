using System.Windows;

namespace Braroren.Selneren.UI.Behaviors
{
    /// <summary>
    /// Bindable alarm mode that PickupDropoutValidationRule lower-cases and compares. The empty
    /// default matches none of its modes.
    /// </summary>
    public class Option2ValueWrapper : DependencyObject
    {
        public static readonly DependencyProperty Option2Property = DependencyProperty.Register( // use static Type name to access 
            "Option2",               // registering name
            typeof(string),        // type of the property
            typeof(Option2ValueWrapper),        // type of the owner
            // some meta data
            new FrameworkPropertyMetadata(""));
        
        public string Option2
        {
            get => (string)GetValue(Option2Property);
            set => SetValue(Option2Property, value);
        }
    }
}
