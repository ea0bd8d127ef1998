/*
 * Collects a new account's name, username and password as a modal dialog. The caller reads the
 * three properties only after ShowDialog returns true, which happens only once all three fields
 * are non-empty.
 */
using System.Windows;

namespace SyreNo
{
    public partial class AddAccountWindow : Window
    {
        public string AccountName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public AddAccountWindow()
        {
            InitializeComponent();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            AccountName = AccountNameTextBox.Text;
            Username = UsernameTextBox.Text;
            Password = PasswordBox.Password;

            if (string.IsNullOrEmpty(AccountName) || string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
            {
                MessageBox.Show("Please fill in all fields.");
                return;
            }

            // Setting DialogResult closes the dialog and makes ShowDialog return this value. The
            // empty-field path above leaves it unset, so the window stays open for correction.
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
