/*
 * Asks for a password twice and accepts it only when the first entry is non-empty, at least six
 * characters long and equal to the second. The preview OK click and the Enter key both run the
 * same check, and Password is set only when it passes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    public partial class PasswordDialog : Window
    {
        public static readonly DependencyProperty MessageTextProperty = DependencyProperty.Register("MessageText", typeof(string), typeof(PasswordDialog), new FrameworkPropertyMetadata(""));

        public string MessageText
        {
            get { return (string)GetValue(MessageTextProperty); }
            set { SetValue(MessageTextProperty, value); }
        }

        public PasswordDialog() { InitializeComponent(); }

        public string Password { get; private set; }

        private void buttonPanel_PreviewOkayClick(object sender, RoutedEventArgs e)  /// Double check validity on click, if there is an error don't fire the okay event.
        {
            // Handled is true exactly when validation fails, which stops the click from reaching
            // the OK action.
            e.Handled = !verifyPasswords();
        }

        private bool verifyPasswords()  /// Verify that both text boxes match
        {
            bool validated = false;
            // Checks run in order and stop at the first failure, so an empty entry shows only the
            // first error even when the boxes differ.
            if (passwordBox1.Password == null || passwordBox1.Password.Length == 0)
            {
                WPFMessageBox.Show(TranslationTables.Lookup("Password_Dialog_Error1"), this);
            }
            else if (passwordBox1.Password.Length < 6)
            {
                WPFMessageBox.Show(TranslationTables.Lookup("Password_Dialog_Error2"), this);
            }
            else if (passwordBox1.Password != passwordBox2.Password)
            {
                WPFMessageBox.Show(TranslationTables.Lookup("Password_Dialog_Error3"), "", MessageBoxButton.OK, MessageBoxImage.Hand, this);
            }
            else
            {
                validated = true;
                // Because it is set only here, Password keeps its earlier value (null at first)
                // after any failed attempt.
                Password = passwordBox1.Password;
            }
            return validated;
        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            passwordBox1.Focus();
            passwordLbl.Text = TranslationTables.Lookup("Password:");
            verifyLbl.Text = TranslationTables.Lookup("Verify:");
        }

        private void this_KeyDown(object sender, KeyEventArgs e)  /// hitting enter triggers dialog result to true
        {
            // Pressing Enter when the check fails shows the error and leaves the dialog open.
            if ((e.Key == Key.Return))
            {
                if (verifyPasswords())
                {
                    DialogResult = true;
                    this.Close();
                }
            }
        }
    }
}
