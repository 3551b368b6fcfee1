/*
 * Gates the app behind a master password stored as a hash in a file under the current directory.
 * On open, the file's presence decides whether the user is creating a password or entering one.
 * Submitting either writes a fresh PBKDF2 record or verifies against the stored one; on success
 * the window exposes the typed password through AuthenticatedPassword and closes with DialogResult
 * true. Stored values that are not in the iterations:salt:hash form are checked as an unsalted
 * SHA-256 Base64 string and, once matched, rewritten in the PBKDF2 form.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace MoneroCustomWallet
{
    public partial class PasswordWindow : Window
    {
        /// <summary>
        /// A relative path, so it resolves against the process working directory.
        /// </summary>
        private const string PasswordFile = "wallet_secure.dat";
        private const int Pbkdf2Iterations = 600_000;
        private const int SaltSize = 16;
        private const int HashSize = 32;
        
        public string AuthenticatedPassword { get; private set; } = "";
        
        /// <summary>
        /// Set only by CheckFirstRun, which the constructor runs before any submit can happen.
        /// </summary>
        private bool isFirstRun = true;

        public PasswordWindow()
        {
            InitializeComponent();
            CheckFirstRun();
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnCloseApp_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        private void CheckFirstRun()
        {
            if (File.Exists(PasswordFile))
            {
                isFirstRun = false;
                TxtTitle.Text = "Enter Master Password";
            }
            else
            {
                isFirstRun = true;
                TxtTitle.Text = "Create Master Password";
            }
        }

        private void BtnSubmit_Click(object sender, RoutedEventArgs e)
        {
            string input = PbPassword.Password;
            // Whitespace-only input is rejected as well as empty input, so such a password can
            // never be created.
            if (string.IsNullOrWhiteSpace(input))
            {
                CustomMessageBox.Show(this, "Password cannot be empty.", "Error", MsgBoxButtons.OK, MsgBoxIcon.Warning);
                return;
            }

            if (isFirstRun)
            {
                // Overwrites the file with a new random-salt record; there is no confirmation
                // field, so the first entry becomes the password.
                File.WriteAllText(PasswordFile, HashPassword(input));
                CustomMessageBox.Show(this, "Master password created successfully!", "Success", MsgBoxButtons.OK, MsgBoxIcon.Info);
            }
            else
            {
                string storedHash = File.ReadAllText(PasswordFile);
                if (!VerifyPassword(input, storedHash, out bool isLegacy))
                {
                    CustomMessageBox.Show(this, "Invalid Master Password!", "Error", MsgBoxButtons.OK, MsgBoxIcon.Error);
                    return;
                }

                // Only the old format triggers a rewrite; a PBKDF2 record with a different
                // iteration count keeps its stored count.
                if (isLegacy)
                {
                    File.WriteAllText(PasswordFile, HashPassword(input));
                }
            }

            // Set only on this success path, so it stays empty when the window is closed or
            // cancelled.
            AuthenticatedPassword = input;
            DialogResult = true;
            Close();
        }

        private static string HashPassword(string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, Pbkdf2Iterations, HashAlgorithmName.SHA256, HashSize);
            // Produces a record like "600000:salt:hash", where the 16-byte salt encodes to 24
            // Base64 characters and the 32-byte hash to 44.
            return $"{Pbkdf2Iterations}:{Convert.ToBase64String(salt)}:{Convert.ToBase64String(hash)}";
        }

        private static bool VerifyPassword(string password, string stored, out bool isLegacy)
        {
            isLegacy = false;
            string[] parts = stored.Trim().Split(':');
            // The iteration count comes from the record, not from the constant, so records made
            // with other counts still verify.
            if (parts.Length == 3 && int.TryParse(parts[0], out int iterations) && iterations > 0)
            {
                byte[] salt;
                byte[] expected;
                try
                {
                    salt = Convert.FromBase64String(parts[1]);
                    expected = Convert.FromBase64String(parts[2]);
                }
                catch (FormatException)
                {
                    return false;
                }

                if (expected.Length == 0)
                    return false;

                // Derives as many bytes as the stored hash holds; FixedTimeEquals compares them
                // without stopping at the first differing byte.
                byte[] actual = Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA256, expected.Length);
                return CryptographicOperations.FixedTimeEquals(actual, expected);
            }

            // Any record that is not a valid three-part form with a positive count falls through
            // to the old-format check.
            isLegacy = true;
            string legacyHash = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
            return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(legacyHash), Encoding.UTF8.GetBytes(stored));
        }
    }
}
