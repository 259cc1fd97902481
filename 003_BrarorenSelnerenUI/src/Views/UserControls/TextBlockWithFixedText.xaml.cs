/*
 * A user control that pairs an editable numeric text with a fixed text, and exposes length, limit,
 * multiple, pickup, dropout and option values for its markup to bind to. Keystrokes are filtered
 * so only digits, dots and commas reach the text box. When focus leaves a box that has a
 * validation error, a three-second timer resets the box's text from its binding source. The
 * constructor points the layout root's DataContext at the control itself, so the inner bindings
 * resolve against these properties.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.Views.UserControls
{
    /// <summary>
    /// Interaction logic for TextBlockWithFixedText.xaml
    /// </summary>
    public partial class TextBlockWithFixedText : UserControl
    {
        /// <summary>
        /// The fixed text defaults to an empty string. Its wrapper clears it whenever the text
        /// value is "OFF".
        /// </summary>
        public static readonly DependencyProperty FixtedTextProperty = DependencyProperty.Register(
            nameof(FixtedText), typeof(object), typeof(TextBlockWithFixedText), new PropertyMetadata(""));
        public static readonly DependencyProperty TextBoxValueProperty = DependencyProperty.Register(
            nameof(TextBoxValue), typeof(string), typeof(TextBlockWithFixedText));
        /// <summary>
        /// Anchored at both ends with *, so the empty string matches, as do "3,5" and "1.25". Any
        /// chunk containing a letter, space or minus sign fails.
        /// </summary>
        private const string Pattern = @"^[0-9.,]*$";
        private static readonly Regex regex = new Regex(Pattern);

        public static readonly DependencyProperty IsValueChangedProperty = DependencyProperty.Register(
           nameof(IsValueChanged), typeof(object), typeof(TextBlockWithFixedText), new PropertyMetadata(false));


        public static readonly DependencyProperty MaxLenghtProperty = DependencyProperty.Register(
               nameof(MaxLenght), typeof(object), typeof(TextBlockWithFixedText), new PropertyMetadata(""));

        public static readonly DependencyProperty MinimumValueProperty = DependencyProperty.Register(
               nameof(MinimumValue), typeof(object), typeof(TextBlockWithFixedText), new PropertyMetadata(""));

        public static readonly DependencyProperty MaximumValueProperty = DependencyProperty.Register(
               nameof(MaximumValue), typeof(object), typeof(TextBlockWithFixedText), new PropertyMetadata(""));

        public static readonly DependencyProperty MultipleValueProperty = DependencyProperty.Register(
               nameof(MultipleValue), typeof(object), typeof(TextBlockWithFixedText), new PropertyMetadata(""));

        public static readonly DependencyProperty PickupValueProperty = DependencyProperty.Register(
               nameof(PickupValue), typeof(object), typeof(TextBlockWithFixedText), new PropertyMetadata(""));

        public static readonly DependencyProperty DropoutValueProperty = DependencyProperty.Register(
               nameof(DropoutValue), typeof(object), typeof(TextBlockWithFixedText), new PropertyMetadata(""));
        public static readonly DependencyProperty Option2Property = DependencyProperty.Register(
               nameof(Option2), typeof(object), typeof(TextBlockWithFixedText), new PropertyMetadata(""));


        #region Properties


        public string FixtedText
        {
            get { return (string)GetValue(FixtedTextProperty); }
            // Only calls through this wrapper apply the "OFF" check, because WPF bindings and
            // styles set the dependency property directly. The comparison is exact and
            // case-sensitive, so "off" or null keep the given text.
            set
            {

                if (TextBoxValue != "OFF")
                {
                    SetValue(FixtedTextProperty, value);
                }
                else
                    SetValue(FixtedTextProperty, "");
            }
        }

        public string TextBoxValue
        {
            get { return (string)GetValue(TextBoxValueProperty); }
            set { SetValue(TextBoxValueProperty, value); }
        }
        public bool IsValueChanged
        {
            get { return (bool)GetValue(IsValueChangedProperty); }
            set { SetValue(IsValueChangedProperty, value); }
        }
        public int MaxLenght
        {
            get { return (int)GetValue(MaxLenghtProperty); }
            set { SetValue(MaxLenghtProperty, value); }
        }

        public decimal MinimumValue
        {
            get { return (decimal)GetValue(MinimumValueProperty); }
            set { SetValue(MinimumValueProperty, value); }
        }
        public decimal MaximumValue
        {
            get { return (decimal)GetValue(MaximumValueProperty); }
            set { SetValue(MaximumValueProperty, value); }
        }
        public decimal MultipleValue
        {
            get { return (decimal)GetValue(MultipleValueProperty); }
            set { SetValue(MultipleValueProperty, value); }
        }
        public decimal PickupValue
        {
            get { return (decimal)GetValue(PickupValueProperty); }
            set { SetValue(PickupValueProperty, value); }
        }
        public decimal DropoutValue
        {
            get { return (decimal)GetValue(DropoutValueProperty); }
            set { SetValue(DropoutValueProperty, value); }
        }
        public string Option2
        {
            get { return (string)GetValue(Option2Property); }
            set { SetValue(Option2Property, value); }
        }
        #endregion


        public TextBlockWithFixedText()
        {
            InitializeComponent();
            // The DataContext is set on the inner root rather than on the control itself. The
            // control therefore still inherits its parent's DataContext, and outer bindings on
            // these properties resolve against the parent view.
            this.LayoutRoot.DataContext = this;
        }


        /// <summary>
        /// This only forwards to the base implementation and adds no behaviour.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }
        /// <summary>
        /// Each text chunk from a keystroke is tested against the pattern, and a failing chunk is
        /// marked handled so the text box never inserts it. For example, '7' and ',' pass while 'a'
        /// and '-' are blocked, so negative values cannot be typed.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Boxes without a validation error are left alone. For a box in error, the invalid text
        /// stays visible for three seconds and is then replaced by the bound source value.
        /// </summary>
        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox txtBox = sender as TextBox;

            if (System.Windows.Controls.Validation.GetHasError(txtBox))
            {
                var dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                dispatcherTimer.Tick += (s, ea) =>
                {
                    // Stopping first makes the timer fire once; without this the reset would
                    // repeat every three seconds.
                    dispatcherTimer.Stop();
                    txtBox.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            // UpdateTarget copies the current source value into the text box,
                            // which discards the text that failed validation. It is queued at
                            // Render priority on the box's dispatcher.
                            BindingOperations.GetBindingExpressionBase(txtBox, TextBox.TextProperty).UpdateTarget();

                        }), DispatcherPriority.Render);
                };
                // The interval is 0 hours, 0 minutes and 3 seconds.
                dispatcherTimer.Interval = new TimeSpan(0, 0, 3);
                dispatcherTimer.Start();
            }

        }
    }
}
