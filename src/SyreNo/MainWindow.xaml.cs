/*
 * Drives a launcher window with three jobs: an account list kept as JSON beside the executable, a
 * server address read from and written back to serverIp.json, and buttons that start external
 * programs. Accounts is bound to the combo box, so adds and removals show at once, and each change
 * is followed by SaveAccounts rewriting the whole file. Logging in runs in a fixed order: save the
 * server address, rewrite the command line of a boot ini, then start the CLI elevated with that
 * ini's name as its argument. Three other buttons start helper executables elevated and disable
 * the window until they exit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;

namespace SyreNo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// This is the in-memory source that SaveAccounts serializes, so every change to it needs a
        /// following save to persist.
        /// </summary>
        public ObservableCollection<Account> Accounts { get; set; }
        /// <summary>
        /// DataContext is this window, so bindings can read and set this value. Login saves
        /// whatever it holds at that moment, null included.
        /// </summary>
        public string ServerIp { get; set; }

        public MainWindow()
        {
            InitializeComponent();
            Accounts = new ObservableCollection<Account>();
            // ItemsSource is assigned before loading, so accounts added by LoadAccounts appear
            // through the collection's change notifications.
            AccountComboBox.ItemsSource = Accounts;
            DataContext = this;
            LoadServerIp();
            LoadAccounts();
        }

        private void LoadServerIp()
        {
            string configFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "serverIp.json");
            if (File.Exists(configFilePath))
            {
                string json = File.ReadAllText(configFilePath);
                // A JSON null leaves ServerIp unset. Property matching is case-sensitive by
                // default, so the key must be spelled Ip.
                var serverConfig = JsonSerializer.Deserialize<ServerConfig>(json);
                if (serverConfig != null)
                {
                    ServerIp = serverConfig.Ip;
                }
            }
            else
            {
                // The window still opens without the file. ServerIp stays null, and the next
                // login's SaveServerIp creates the file with a null Ip.
                MessageBox.Show("serverIp.json not found!");
            }
        }

        private void SaveServerIp()
        {
            string configFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "serverIp.json");
            var serverConfig = new ServerConfig { Ip = ServerIp };
            string json = JsonSerializer.Serialize(serverConfig);
            File.WriteAllText(configFilePath, json);
        }

        /// <summary>
        /// The file sits beside the executable, as serverIp.json does, whatever the working
        /// directory. A missing file or a JSON null leaves the list empty.
        /// </summary>
        private void LoadAccounts()
        {
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json");
            if (File.Exists(filePath))
            {
                var json = File.ReadAllText(filePath);
                var accounts = JsonSerializer.Deserialize<List<Account>>(json);
                if (accounts != null)
                {
                    foreach (var account in accounts)
                    {
                        Accounts.Add(account);
                    }
                }
            }
        }

        private void AddAccount_Click(object sender, RoutedEventArgs e)
        {
            var addAccountWindow = new AddAccountWindow();
            // ShowDialog returns bool?, and comparing to true skips both false and null, so a
            // cancelled or closed dialog adds nothing.
            if (addAccountWindow.ShowDialog() == true)
            {
                var newAccount = new Account
                {
                    AccountName = addAccountWindow.AccountName,
                    Username = addAccountWindow.Username,
                    Password = addAccountWindow.Password
                };
                Accounts.Add(newAccount);
                SaveAccounts();
            }
        }

        private void DeleteAccount_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the pattern fails and the click does nothing.
            if (AccountComboBox.SelectedItem is Account selectedAccount)
            {
                Accounts.Remove(selectedAccount);
                SaveAccounts();
            }
        }

        private void RunAshitaCli()
        {
            // With BaseDirectory ending in a separator, GetParent returns that directory itself.
            // Parent is then the folder containing the executable's folder, and the tool paths
            // below hang off it.
            var parentParentDirectory = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory)?.Parent;
            string parentParentPath = parentParentDirectory.FullName;

            try
            {
                // UseShellExecute is needed for the runas verb, which asks Windows to start the
                // process elevated. A declined elevation prompt surfaces as an exception caught
                // below.
                var processInfo = new ProcessStartInfo
                {
                    FileName = parentParentPath + @"\Ashita4\ashita-cli.exe",
                    Arguments = "Dalamud.ini",
                    WorkingDirectory = parentParentPath + @"\Ashita4",
                    UseShellExecute = true,
                    Verb = "runas"
                };

                Process.Start(processInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error running Ashita CLI as admin: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (AccountComboBox.SelectedItem is Account selectedAccount)
            {
                var username = selectedAccount.Username;
                var password = selectedAccount.Password;

                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                {
                    MessageBox.Show("The selected account does not have valid username and password.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The ini is rewritten before the CLI starts, because the CLI is pointed at that
                // ini by name and reads the new command line from it.
                SaveServerIp();
                UpdateDalamudIni(username, password, ServerIp);
                RunAshitaCli();
            }
            else
            {
                MessageBox.Show("Please select an account to log in.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnCreateLogin_Click(object sender, RoutedEventArgs e)
        {
            var parentParentDirectory = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory)?.Parent;
            string bootloaderPath = Path.Combine(parentParentDirectory.FullName, @"Ashita4\bootloader\pol.exe");

            try
            {
                var processInfo = new ProcessStartInfo
                {
                    FileName = bootloaderPath,
                    ArgumentList = { "--server", ServerIp ?? string.Empty },
                    UseShellExecute = true
                };

                Process.Start(processInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error running Ashita CLI: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void UpdateDalamudIni(string username, string password, string serverIp)
        {
            try
            {
                string targetFilePath = Path.Combine((Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory)?.Parent).FullName, @"Ashita4\config\boot\Dalamud.ini");
                if (!File.Exists(targetFilePath))
                {
                    MessageBox.Show($"The file {targetFilePath} does not exist.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                var lines = File.ReadAllLines(targetFilePath);
                for (int i = 0; i < lines.Length; i++)
                {
                    // Only the first line starting exactly with "command =" is replaced. If there
                    // is none, the file is written back unchanged.
                    if (lines[i].StartsWith("command ="))
                    {
                        lines[i] = $"command = --server {serverIp} --user {username} --password \"{password}\"";
                        break;
                    }
                }

                // WriteAllLines writes a newline after every line, so the file is rewritten with
                // the platform line ending and a final newline.
                File.WriteAllLines(targetFilePath, lines);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error updating Dalamud.ini: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SaveAccounts()
        {
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json");
            // ToList produces a List<Account>, the same shape LoadAccounts deserializes, so the
            // file round-trips.
            var json = JsonSerializer.Serialize(Accounts.ToList());
            File.WriteAllText(filePath, json);
        }

        private void OpenSecondProgramButton_Click(object sender, RoutedEventArgs e)
        {
            var exedirectory = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory);
            // Interpolating the DirectoryInfo gives its path. With BaseDirectory ending in a
            // separator, that is the executable's own folder.
            string secondProgramPath = $"{exedirectory}\\AshitaSettings.exe";
            try
            {
                // The window is disabled and WaitForExit blocks on the UI thread, so the user
                // can't act until the helper closes. The catch re-enables the window if Start
                // fails.
                this.IsEnabled = false;
                using Process process = new Process();
                process.StartInfo.FileName = secondProgramPath;
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.Verb = "runas";
                process.Start();
                process.WaitForExit();
                this.IsEnabled = true;
            }
            catch (Exception ex)
            {
                this.IsEnabled = true;
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        private void DownloadDatFilesButton_Click(object sender, RoutedEventArgs e)
        {
            var exedirectory = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory);
            // Same elevated, blocking launch as the settings helper, for a different executable
            // beside this one.
            string secondProgramPath = $"{exedirectory}\\DalamudDATDownload.exe";
            try
            {
                this.IsEnabled = false;
                using Process process = new Process();
                process.StartInfo.FileName = secondProgramPath;
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.Verb = "runas";
                process.Start();
                process.WaitForExit();
                this.IsEnabled = true;
            }
            catch (Exception ex)
            {
                this.IsEnabled = true;
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        private void OpenPlugins_Click(object sender, RoutedEventArgs e)
        {
            var exedirectory = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory);
            // Same elevated, blocking launch again. The window stays disabled for as long as this
            // helper runs.
            string secondProgramPath = $"{exedirectory}\\AshitaPlugins.exe";
            try
            {
                this.IsEnabled = false;
                using Process process = new Process();
                process.StartInfo.FileName = secondProgramPath;
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.Verb = "runas";
                process.Start();
                process.WaitForExit();
                this.IsEnabled = true;
            }
            catch (Exception ex)
            {
                this.IsEnabled = true;
                MessageBox.Show("Error: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Serialized to accounts.json by property name, so renaming a property stops existing files
    /// from loading into it.
    /// </summary>
    public class Account
    {
        public string AccountName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Shape of serverIp.json: a single Ip property, read at startup and written on each login.
    /// </summary>
    public class ServerConfig
    {
        public string Ip { get; set; }
    }
}
