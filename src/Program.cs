/*
 * Runs the app as a loop of unlock sessions. Each session asks for the master password, opens or
 * creates the vault file, and runs the main window until it closes. A lock request starts a fresh
 * session, and anything else ends the process.
 */
using System.Security.Cryptography;
using BrariZa.Services;
using BrariZa.Storage;
using BrariZa.Dialogs;

namespace BrariZa;

internal static class Program
{
    [STAThread]
    static void Main()
    {
        ApplicationConfiguration.Initialize();
        string vaultPath = VaultFileStore.GetDefaultVaultPath();
        // Each pass is one unlocked session, and the loop repeats only while the main window
        // reports a lock request.
        while (RunSession(vaultPath)) { }
    }

    static bool RunSession(string vaultPath)
    {
        bool vaultExists = File.Exists(vaultPath);
        Models.Vault vault;
        string password;
        using (var dialog = new MasterPasswordDialog(!vaultExists))
        {
            if (dialog.ShowDialog() != DialogResult.OK) return false;
            password = dialog.Password;
            try
            {
                vault = vaultExists
                    ? VaultService.Open(vaultPath, password)
                    : VaultService.CreateNew(vaultPath, password);
            }
            catch (CryptographicException)
            {
                // A CryptographicException covers both a wrong password and a damaged file, so one
                // message serves both.
                MessageBox.Show("The master password is incorrect, or the vault file is damaged.",
                    "Unable to Open Vault", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "A Priori Vault", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        using var main = new MainForm(vault, vaultPath, password);
        password = string.Empty;
        Application.Run(main);
        return main.LockRequested;
    }
}
