/*
 * A user control that exposes three dependency properties, an item source, a selected item and a
 * changed flag, which a parent view can bind to. The class has no behaviour of its own beyond
 * loading its markup in the constructor.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Controls
{
    /// <summary>
    /// Interaction logic for ExtendedComboBox.xaml
    /// </summary>
    public partial class ExtendedComboBox : UserControl
    {

        #region Dependency Properties
        /// <summary>
        /// The default is null, so the control shows no items until a source is bound or assigned.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
                nameof(ItemsSource), typeof(IEnumerable), typeof(ExtendedComboBox), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
                nameof(SelectedItem), typeof(object), typeof(ExtendedComboBox), new PropertyMetadata(null));

        /// <summary>
        /// The flag starts as false. Because it is a dependency property, a two-way binding can
        /// carry changes back to the parent view's model.
        /// </summary>
        public static readonly DependencyProperty IsValueChangedProperty = DependencyProperty.Register(
                nameof(IsValueChanged), typeof(bool), typeof(ExtendedComboBox), new PropertyMetadata(false));

        #endregion

        #region Properties

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// The type is object, so items of any type can be selected and bound without a converter.
        /// </summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsValueChanged
        {
            get { return (bool)GetValue(IsValueChangedProperty); }
            set { SetValue(IsValueChangedProperty, value); }
        }

        #endregion
        public ExtendedComboBox()
        {
            InitializeComponent();
        }

    }
}
