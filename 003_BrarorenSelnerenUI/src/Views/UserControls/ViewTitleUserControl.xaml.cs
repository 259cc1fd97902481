/*
 * A title bar user control that shows a view title, a back-navigation command and a three-step
 * progress indicator. The title, the command and a flag for hiding step text are dependency
 * properties, which the markup binds to through the layout root's DataContext. ActiveStep and
 * LastVisibleStep are plain properties whose setters restyle named elements directly. ActiveStep
 * switches each step between blue and grey images and between the active and inactive text styles.
 * LastVisibleStep collapses the steps and arrows after the chosen step.
 */
using NLog;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Window = System.Windows.Window;

namespace Braroren.Selneren.UI.Views.UserControls
{
    /// <summary>
    /// Interaction logic for ViewTitleUserControl.xaml
    /// </summary>
    public partial class ViewTitleUserControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The flag is registered with type object, but the wrapper casts it to bool, so the
        /// default is false.
        /// </summary>
        public static readonly DependencyProperty IsStepTextHiddenProperty = DependencyProperty.Register(
            nameof(IsStepTextHidden), typeof(object), typeof(ViewTitleUserControl), new PropertyMetadata(false));

        public static readonly DependencyProperty ViewTitleProperty = DependencyProperty.Register(
            nameof(ViewTitle), typeof(object), typeof(ViewTitleUserControl), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandNavigateBackProperty = DependencyProperty.Register(
            nameof(CommandNavigateBack), typeof(object), typeof(ViewTitleUserControl), new PropertyMetadata(null));

        /// <summary>
        /// These backing fields belong to plain properties rather than dependency properties, so
        /// they can be set from code or markup but cannot be binding targets.
        /// </summary>
        private short _activeStep;
        private short _lastVisibleStep;

        #region Properties

        public short ActiveStep
        {
            get { return _activeStep; }
            // Every set restyles all three steps. The step equal to the value gets its blue image
            // and active style, and the others get grey and inactive. For example, 2 makes step 2
            // blue and steps 1 and 3 grey, while a value outside 1–3 turns all three grey.
            set
            {
                _activeStep = value;
                // FindResource throws when a key is missing, so the style keys and the six image
                // keys must exist in the control's resources.
                Style activeStyle = FindResource("ActiveStep") as Style;
                Style inactiveStyle = FindResource("InactiveStep") as Style;

                if (_activeStep == 1)
                {
                    this.Step1Image.Source = LayoutRoot.FindResource("ImageStep1Blue") as System.Windows.Media.Imaging.BitmapImage;
                    this.Step1TextBlock.Style = activeStyle;
                }
                else
                {
                    this.Step1Image.Source = LayoutRoot.FindResource("ImageStep1Grey") as System.Windows.Media.Imaging.BitmapImage;
                    this.Step1TextBlock.Style = inactiveStyle;
                }
                if (_activeStep == 2)
                {
                    this.Step2Image.Source = LayoutRoot.FindResource("ImageStep2Blue") as System.Windows.Media.Imaging.BitmapImage;
                    this.Step2TextBlock.Style = activeStyle;
                }
                else
                {
                    this.Step2Image.Source = LayoutRoot.FindResource("ImageStep2Grey") as System.Windows.Media.Imaging.BitmapImage;
                    this.Step2TextBlock.Style = inactiveStyle;
                }
                if (_activeStep == 3)
                {
                    this.Step3Image.Source = LayoutRoot.FindResource("ImageStep3Blue") as System.Windows.Media.Imaging.BitmapImage;
                    this.Step3TextBlock.Style = activeStyle;
                }
                else
                {
                    this.Step3Image.Source = LayoutRoot.FindResource("ImageStep3Grey") as System.Windows.Media.Imaging.BitmapImage;
                    this.Step3TextBlock.Style = inactiveStyle;
                }
            }
        }

        public short LastVisibleStep
        {
            get { return this._lastVisibleStep; }
            // The value 1 collapses both arrows and the images and texts of steps 2 and 3. The
            // value 2 collapses only the step 3 image, the step 3 text and the second arrow.
            // Elements are only ever collapsed, never shown again, so a later higher value does
            // not restore them.
            set
            {
                _lastVisibleStep = value;
                if (_lastVisibleStep == 1)
                {
                    this.Step2TextBlock.Visibility =
                            this.Step2Image.Visibility = Visibility.Collapsed;

                    this.Step1Arrow.Visibility =
                            this.Step3Image.Visibility =
                            this.Step3TextBlock.Visibility =
                            this.Step2Arrow.Visibility = Visibility.Collapsed;
                }
                else if (_lastVisibleStep == 2)
                {
                    this.Step3TextBlock.Visibility =
                            this.Step3Image.Visibility =
                            this.Step2Arrow.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Every value other than 1 and 2, 3 included, changes nothing and writes an
                    // info entry through NLog.
                    LogManager.GetCurrentClassLogger().Info("This case should never happen (ViewTitleUserControl - LastVisibleStep)");
                }
            }
        }

        public bool IsStepTextHidden
        {
            get { return (bool)GetValue(IsStepTextHiddenProperty); }
            set { SetValue(IsStepTextHiddenProperty, value); }
        }

        public string ViewTitle
        {
            get { return (string)GetValue(ViewTitleProperty); }
            set { SetValue(ViewTitleProperty, value); }
        }

        public ICommand CommandNavigateBack
        {
            get { return (ICommand)GetValue(CommandNavigateBackProperty); }
            set { SetValue(CommandNavigateBackProperty, value); }
        }

        #endregion

        public ViewTitleUserControl()
        {
            InitializeComponent();
            // As in the other controls, only the inner root takes this control as its DataContext,
            // so the control keeps its inherited one for bindings set by the parent view.
            LayoutRoot.DataContext = this;
        }
    }
}
