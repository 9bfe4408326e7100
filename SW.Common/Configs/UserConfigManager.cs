using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using SW.Common.Exceptions;
using SW.Common.Helpers;

namespace SW.Common.Configs
{
    /// <summary>
    /// The current user's settings: the chosen vault, kept in a file under GlobalConst.USER_SETTINGS_DIR.
    /// </summary>
    public static class UserConfigManager
    {
        private static string UserConfigPath => Path.Combine(PathHelper.ResolveEnvVariables(GlobalConst.USER_SETTINGS_DIR), "UserConfig.xml");

        /// <summary>
        /// The stored vault; throws when none has been chosen.
        /// </summary>
        public static string GetVault()
        {
            return ReadVault() ?? throw new IntegrationException("No vault has been chosen yet");
        }

        /// <summary>
        /// The stored vault, else the only registered one, else (interactive only) the one the user
        /// picks, which is then stored. Null when still undecided.
        /// </summary>
        public static string GetVault(bool interactive, List<string> vaults)
        {
            string vault = ReadVault();
            if (vault == null && vaults.Count == 1)
            {
                vault = vaults[0];
            }
            if (vault == null && interactive)
            {
                vault = AskVault(vaults, "");
                if (string.IsNullOrWhiteSpace(vault))
                {
                    return null;
                }
                SaveUserConfig(vault);
            }
            return vault;
        }

        public static void SaveUserConfig(string vaultName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(UserConfigPath));
            new XDocument(new XElement("UserConfig", new XElement("Vault", vaultName))).Save(UserConfigPath);
        }

        private static string ReadVault()
        {
            if (!File.Exists(UserConfigPath))
            {
                return null;
            }
            string vault = XDocument.Load(UserConfigPath).Root.Element("Vault")?.Value;
            return string.IsNullOrWhiteSpace(vault) ? null : vault;
        }

        /// <summary>
        /// Modal vault picker. Returns the chosen vault, or "" when the user cancels. WPF types
        /// appear only in this method, so the rest of the class runs where WPF is missing.
        /// </summary>
        public static string AskVault(List<string> vaults, string preselectedVault)
        {
            var list = new System.Windows.Controls.ListBox { ItemsSource = vaults, SelectedItem = preselectedVault, Height = 150 };
            var ok = new System.Windows.Controls.Button { Content = "OK", IsDefault = true, Width = 80, Margin = new System.Windows.Thickness(0, 8, 0, 0) };
            var panel = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(10) };
            panel.Children.Add(new System.Windows.Controls.TextBlock { Text = "Select the vault:" });
            panel.Children.Add(list);
            panel.Children.Add(ok);
            var window = new System.Windows.Window
            {
                Title = "Vault",
                Content = panel,
                SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                ResizeMode = System.Windows.ResizeMode.NoResize
            };
            ok.Click += (s, e) => window.DialogResult = list.SelectedItem != null;
            return window.ShowDialog() == true ? (string)list.SelectedItem : "";
        }
    }
}
