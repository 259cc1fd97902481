/*
 * Drives a scrollable help text whose chapter headings are TextBlocks named in XAML. External
 * hyperlinks are handed to the operating system shell. Internal hyperlinks carry a chapter key in
 * their Tag, which Hyperlink_Navigate matches to one of those TextBlocks and scrolls into view. On
 * load, a static flag on ConstantsProperties can request a one-time jump to chapter7, and the load
 * handler clears that flag afterwards.
 */
using Braroren.Selneren.Common.Constants;
using NLog;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;


namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for UserAccountView.xaml
    /// </summary>
    public partial class UserAccountView : UserControl
    {
        public UserAccountView()
        {
            // InitializeComponent builds the XAML tree and assigns the chapter TextBlock fields;
            // the navigation handlers below read those fields, so it must run before any of them.
            InitializeComponent();
        }

        /// <summary>
        /// Handles RequestNavigate for hyperlinks that carry a NavigateUri: the absolute URI is
        /// opened by whatever the shell associates with it, such as the default browser for an http
        /// address.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute must be true because a URL is not an executable; with it false, the
            // default on .NET Core and later, Process.Start tries to run the URI as a file and
            // throws.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });

            // Marking the event handled stops it from routing further, so no enclosing navigation
            // host also tries to follow the link.
            e.Handled = true;
        }

        /// <summary>
        /// Click handler for in-document links; for example, a Hyperlink whose Tag is "Chapter2_3"
        /// resolves to the chapter2_3 TextBlock, which is then scrolled into view.
        /// </summary>
        private void Hyperlink_Navigate(object sender, RoutedEventArgs e)
        {
            // destination is null when the sender is not a Hyperlink or its Tag is not a string;
            // string.Compare orders null before every string, so no case matches and the default
            // branch runs.
            string destination = (sender as Hyperlink)?.Tag as string;
            TextBlock chapter = null;
            switch (destination)
            {
                // Each guard compares the whole string case-sensitively under the current culture,
                // so "Chapter1" never matches "Chapter1_1" and a tag such as "chapter1" falls
                // through to default. A new chapter needs both a named TextBlock in XAML and a
                // case here.
                case var someVal when string.Compare(someVal, "Chapter1", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter1;
                    break;
                case var someVal when string.Compare(someVal, "Chapter1_1", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter1_1;
                    break;
                case var someVal when string.Compare(someVal, "Chapter1_2", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter1_2;
                    break;
                case var someVal when string.Compare(someVal, "Chapter2", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter2;
                    break;
                case var someVal when string.Compare(someVal, "Chapter2_1", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter2_1;
                    break;
                case var someVal when string.Compare(someVal, "Chapter2_2", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter2_2;
                    break;
                case var someVal when string.Compare(someVal, "Chapter2_3", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter2_3;
                    break;
                case var someVal when string.Compare(someVal, "Chapter2_4", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter2_4;
                    break;
                case var someVal when string.Compare(someVal, "Chapter2_5", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter2_5;
                    break;
                case var someVal when string.Compare(someVal, "Chapter3", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter3;
                    break;
                case var someVal when string.Compare(someVal, "Chapter3_1", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter3_1;
                    break;
                case var someVal when string.Compare(someVal, "Chapter3_2", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter3_2;
                    break;
                case var someVal when string.Compare(someVal, "Chapter4", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter4;
                    break;
                case var someVal when string.Compare(someVal, "Chapter5", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter5;
                    break;
                case var someVal when string.Compare(someVal, "Chapter6", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter6;
                    break;
                case var someVal when string.Compare(someVal, "Chapter7", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter7;
                    break;
                case var someVal when string.Compare(someVal, "Chapter7_1", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter7_1;
                    break;
                case var someVal when string.Compare(someVal, "Chapter7_2", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter7_2;
                    break;
                case var someVal when string.Compare(someVal, "Chapter7_3", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter7_3;
                    break;
                case var someVal when string.Compare(someVal, "Chapter7_4", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter7_4;
                    break;
                case var someVal when string.Compare(someVal, "Chapter7_5", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter7_5;
                    break;
                case var someVal when string.Compare(someVal, "Chapter7_6", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter7_6;
                    break;
                case var someVal when string.Compare(someVal, "Chapter7_7", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter7_7;
                    break;
                case var someVal when string.Compare(someVal, "Chapter8", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter8;
                    break;
                case var someVal when string.Compare(someVal, "Chapter8_1", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter8_1;
                    break;
                case var someVal when string.Compare(someVal, "Chapter8_2", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter8_2;
                    break;
                case var someVal when string.Compare(someVal, "Chapter8_3", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter8_3;
                    break;
                case var someVal when string.Compare(someVal, "Chapter8_4", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter8_4;
                    break;
                case var someVal when string.Compare(someVal, "Chapter9", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter9;
                    break;
                case var someVal when string.Compare(someVal, "Chapter9_1", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter9_1;
                    break;
                case var someVal when string.Compare(someVal, "Chapter9_2", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter9_2;
                    break;
                case var someVal when string.Compare(someVal, "Chapter10", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter10;
                    break;
                case var someVal when string.Compare(someVal, "Chapter11", false, CultureInfo.CurrentCulture) == 0:
                    chapter = chapter11;
                    break;
                // Unknown or missing tags are only logged at Info level; chapter stays null, so
                // nothing scrolls.
                default:
                    LogManager.GetCurrentClassLogger().Info("This case should never happen (UserAccountView - Hyperlink_Navigate)");
                    break;
            }
            // BringIntoView asks the enclosing ScrollViewer to scroll until this rectangle, given
            // in the chapter TextBlock's own coordinates, is visible; the load handler uses the
            // same rectangle, so both paths position a heading alike.
            chapter?.BringIntoView(new Rect(800, 400, 200, 200));

            // Handled stops the Click from bubbling to ancestor elements.
            e.Handled = true;
        }

        /// <summary>
        /// Runs each time the control is loaded into the visual tree.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is static, so it is shared by every instance and outlives this view being
            // torn down and rebuilt.
            if (ConstantsProperties.ShouldDisplayChapter7)
            {
                TextBlock chapterToDisplay = null;
                chapterToDisplay = chapter7;
                chapterToDisplay?.BringIntoView(new Rect(800, 400, 200, 200));
            }

            // Cleared unconditionally, even when it was already false, so the jump to chapter7
            // happens on at most one load each time the flag is set.
            ConstantsProperties.ShouldDisplayChapter7 = false;
        }
    }
}
