/*
 * Copies what is typed in two password boxes, the new password and its confirmation, into the view
 * model's Password and PasswordConfirm properties through dynamic calls, because
 * PasswordBox.Password is not a bindable property. Pressing and holding a box's eye icon swaps
 * that box for a plain text box holding a copy of the text. Releasing the button or leaving the
 * icon swaps them back. When the popup becomes visible while its view model reports it as the
 * current popup, both boxes are cleared.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Braroren.Selneren.UI.ViewModels;

namespace Braroren.Selneren.UI.Views.Popups
{
public partial class ChangePasswordPopUpView
{
    public ChangePasswordPopUpView()
    {
        this.InitializeComponent();
        // Both icons start on the Show image that HidePassword also sets, so they begin in the
        // masked state.
        this.ImageShowHide.Source = new BitmapImage(new System.Uri(@"..\..\Images\Show.png", System.UriKind.Relative));
        this.ImageShowHideConfirm.Source = new BitmapImage(new System.Uri(@"..\..\Images\Show.png", System.UriKind.Relative));
    }

    private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        // With no data context there is no view model to write to, so the icon visibility is left
        // unchanged as well.
        if (this.DataContext == null)
        {
            return;
        }

        // Emptying the box hides the reveal icon and empties the view model's Password.
        if (((PasswordBox)sender).Password.Length > 0)
        {
            this.ImageShowHide.Visibility = Visibility.Visible;

            // Through dynamic, any DataContext type with a settable Password property works; a
            // type without one fails only at run time with a RuntimeBinderException.
            dynamic contextInstance = this.DataContext;
            contextInstance.Password = ((PasswordBox)sender).Password;
        }
        else
        {
            this.ImageShowHide.Visibility = Visibility.Hidden;
            ((dynamic)this.DataContext).Password = string.Empty;
        }
    }

    /// <summary>
    /// Mirrors passwordBox_PasswordChanged for the confirmation box, its own icon and the view
    /// model's PasswordConfirm property.
    /// </summary>
    private void passwordBox_PasswordChangedConfirm(object sender, RoutedEventArgs e)
    {
        if (this.DataContext == null)
        {
            return;
        }

        if (((PasswordBox)sender).Password.Length > 0)
        {
            this.ImageShowHideConfirm.Visibility = Visibility.Visible;

            dynamic contextInstance = this.DataContext;
            contextInstance.PasswordConfirm = ((PasswordBox)sender).Password;
        }
        else
        {
            this.ImageShowHideConfirm.Visibility = Visibility.Hidden;
            ((dynamic)this.DataContext).PasswordConfirm = string.Empty;
        }
    }

    private void ImageShowHide_MouseLeave(object sender, MouseEventArgs e)
    {
        this.HidePassword((Image)sender);
    }

    /// <summary>
    /// Restores the masked state for the pair that owns the icon: Show image at 26 by 14, text box
    /// hidden, password box shown and focused. The pair is chosen by whether the image's name
    /// contains "Confirm", so renaming the images in XAML changes which pair is toggled.
    /// </summary>
    private void HidePassword(Image img)
    {
        img.Source = new BitmapImage(new System.Uri(@"..\..\Images\Show.png", System.UriKind.Relative));
        img.Width = 26;
        img.Height = 14;

        if (img.Name.Contains("Confirm"))
        {
            this.textBox_VisiblePasswordboxConfirm.Visibility = Visibility.Hidden;
            this.passwordBoxConfirm.Visibility = Visibility.Visible;
            this.passwordBoxConfirm.Focus();
        }
        else
        {
            this.textBox_VisiblePasswordbox.Visibility = Visibility.Hidden;
            this.passwordBox.Visibility = Visibility.Visible;
            this.passwordBox.Focus();
        }
    }

    /// <summary>
    /// Marking the press handled keeps it from travelling further along the route to other
    /// handlers.
    /// </summary>
    private void ImageShowHide_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        this.ShowPassword((Image)sender);
        e.Handled = true;
    }

    /// <summary>
    /// The text box gets a one-time copy of the password taken at press time, and the Hide image is
    /// sized 26 by 26 against 26 by 14 when masked.
    /// </summary>
    private void ShowPassword(Image img)
    {
        img.Source = new BitmapImage(new System.Uri(@"..\..\Images\Hide.png", System.UriKind.Relative));
        img.Width = 26;
        img.Height = 26;

        if (img.Name.Contains("Confirm"))
        {
            this.textBox_VisiblePasswordboxConfirm.Visibility = Visibility.Visible;
            this.passwordBoxConfirm.Visibility = Visibility.Hidden;
            this.textBox_VisiblePasswordboxConfirm.Text = this.passwordBoxConfirm.Password;
        }
        else
        {
            this.textBox_VisiblePasswordbox.Visibility = Visibility.Visible;
            this.passwordBox.Visibility = Visibility.Hidden;
            this.textBox_VisiblePasswordbox.Text = this.passwordBox.Password;
        }
    }

    /// <summary>
    /// Together with MouseLeave, this means that dragging off the icon while the button is still
    /// held also masks the password again.
    /// </summary>
    private void ImageShowHide_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        this.HidePassword((Image)sender);
        e.Handled = true;
    }

    private void DockpanelUsername_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        this.SetUserNameFocus();
    }

    /// <summary>
    /// Acts only when the sender is itself a PasswordBox; from any other sender the click is
    /// ignored.
    /// </summary>
    private void DockpanelPassword_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is PasswordBox)
        {
            this.SetPasswordFocus((PasswordBox)sender);
        }
    }

    private void SetUserNameFocus()
    {
    }

    /// <summary>
    /// BeginInvoke at Input priority queues the focus change so it runs after the current mouse
    /// handler returns, and it sets both logical and keyboard focus on the box.
    /// </summary>
    private void SetPasswordFocus(PasswordBox pb)
    {
        this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(
                                        delegate
                                            {
                                                pb.Focus();
                                                Keyboard.Focus(pb);
                                            }));
    }

    private void Control_PreviewKeyDown(object sender, KeyEventArgs e)
    {
    }

    /// <summary>
    /// Any press with ClickCount of 2 or more is swallowed, so a double-click acts only on its
    /// first press (ClickCount 1).
    /// </summary>
    private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ClickCount >= 2)
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// Clears both boxes only on becoming visible, with a data context present and that view model
    /// reporting itself as the current popup. The cast throws if DataContext is of another type.
    /// </summary>
    private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (this.DataContext == null || !((ChangePasswordPopUpViewModel)this.DataContext).IsCurrentPopup()
                                || (bool)e.NewValue != true)
        {
            return;
        }

        this.passwordBox?.Clear();
        this.passwordBoxConfirm?.Clear();
    }
}
}
