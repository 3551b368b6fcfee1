/*
 * Runs a WPF wallet window that launches a separate monero-wallet-rpc process for each opened
 * wallet, on a free loopback port, and talks to it through MoneroRpcClient. At startup it asks for
 * the master password, reads the daemon address and the server path from settings.json, and
 * decrypts the saved wallet list. Once the window has rendered, the user picks Simple mode, which
 * shows one wallet, or Multi mode, which opens every saved wallet at once in a list.
 * _runningWallets gains a wallet as soon as its launch starts, but _walletServers gains an entry
 * only after the wallet call succeeds, and refreshes, sends and shutdown all go through that
 * dictionary. A 15-second timer and the user's actions refresh the balances and heights, while
 * transfers are loaded only for _shownWallet.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MoneroCustomWallet
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Resolved against the process's current directory, while settings.json is read from the
        /// application's base directory.
        /// </summary>
        private const string WalletsFile = "wallets.dat";
        /// <summary>
        /// Made absolute before it is passed as --wallet-dir, and each wallet's Path is a file name
        /// inside it.
        /// </summary>
        private const string WalletDir = "wallets";

        /// <summary>
        /// These three fields are set only in the constructor, and they stay empty if the password
        /// dialog is cancelled.
        /// </summary>
        private readonly string _masterPassword = "";
        private readonly string _daemonAddress = "";
        private readonly string _walletRpcPath = "";
        private readonly List<WalletModel> _savedWallets = new();
        /// <summary>
        /// Bound to LstWallets. A wallet enters when its launch starts and leaves when the launch
        /// fails or the wallet is stopped.
        /// </summary>
        private readonly ObservableCollection<WalletModel> _runningWallets = new();
        /// <summary>
        /// Gains an entry only after the open, create or restore call succeeds. Wallets that are
        /// still loading are therefore skipped by refreshes, sends and shutdown.
        /// </summary>
        private readonly Dictionary<WalletModel, (Process Process, MoneroRpcClient Rpc)> _walletServers = new();
        private readonly DispatcherTimer _refreshTimer = new() { Interval = TimeSpan.FromSeconds(15) };
        private bool _isMultiMode;
        /// <summary>
        /// The wallet bound to PanelWallet, and the only one whose transfers are fetched on
        /// refresh.
        /// </summary>
        private WalletModel? _shownWallet;

        public MainWindow()
        {
            InitializeComponent();

            var passwordWindow = new PasswordWindow();
            // Anything other than a confirmed dialog ends the application. The return skips
            // loading the settings and the wallets.
            if (passwordWindow.ShowDialog() != true)
            {
                Application.Current.Shutdown();
                return;
            }
            // Kept so the password typed again in the send confirmation can be checked against it.
            _masterPassword = passwordWindow.AuthenticatedPassword;

            var settings = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")));
            // Keys missing from settings.json become empty strings.
            _daemonAddress = settings["DaemonAddress"]?.ToString() ?? "";
            _walletRpcPath = settings["WalletRpcPath"]?.ToString() ?? "";

            // Without the file the saved list stays empty, and a null deserialization also falls
            // back to an empty list.
            if (File.Exists(WalletsFile))
                _savedWallets = JsonConvert.DeserializeObject<List<WalletModel>>(SecureBackup.Decrypt(File.ReadAllText(WalletsFile))) ?? new();

            LstWallets.ItemsSource = _runningWallets;
            // Refreshes the running wallets one after another over a copy of the list. Launches
            // and stops can change the collection while a refresh awaits.
            _refreshTimer.Tick += async (_, _) =>
            {
                foreach (var wallet in _runningWallets.ToList())
                    await RefreshWalletAsync(wallet);
            };
        }

        /// <summary>
        /// Runs after the window is shown, which WPF requires of a window that owns dialogs.
        /// </summary>
        private async void Window_ContentRendered(object? sender, EventArgs e)
        {
            var modeDialog = new ModeSelectDialog { Owner = this };
            if (modeDialog.ShowDialog() != true)
            {
                Close();
                return;
            }

            _isMultiMode = modeDialog.IsMultiMode;
            LstWallets.Visibility = _isMultiMode ? Visibility.Visible : Visibility.Collapsed;
            // Started before any wallet opens. Ticks skip wallets that have no server yet.
            _refreshTimer.Start();

            if (_isMultiMode)
            {
                // Each saved wallet gets its own server and port. No wallet is shown until one is
                // selected in the list.
                await Task.WhenAll(_savedWallets.Select(OpenWalletAsync));
                return;
            }

            // With one saved wallet it is opened directly, and with none nothing opens.
            WalletModel? wallet = _savedWallets.FirstOrDefault();
            if (_savedWallets.Count > 1)
            {
                var picker = new InputDialog("Which wallet do you want to open?",
                    _savedWallets.Select(w => w.Name).ToArray()) { Owner = this };
                // Cancelling, or a name with no match, leaves wallet null. Duplicate names resolve
                // to the first match.
                wallet = picker.ShowDialog() == true ? _savedWallets.FirstOrDefault(w => w.Name == picker.Answer) : null;
            }
            if (wallet != null)
            {
                // Shown before opening so the panel can reflect IsLoading. Its first refresh
                // returns at once because no server is recorded yet.
                ShowWallet(wallet);
                await OpenWalletAsync(wallet);
            }
        }

        private Task<bool> OpenWalletAsync(WalletModel wallet) =>
            RunWalletAsync(wallet, "open_wallet",
                new JObject { ["filename"] = wallet.Path, ["password"] = wallet.WalletPassword });

        /// <summary>
        /// Starts a monero-wallet-rpc of its own for the wallet and opens, creates or restores the
        /// wallet in it with the given call.
        /// </summary>
        private async Task<bool> RunWalletAsync(WalletModel wallet, string method, JObject parameters)
        {
            // Listed before launch so the loading state is visible, and the catch removes it
            // again.
            _runningWallets.Add(wallet);
            wallet.IsLoading = true;
            Process? process = null;
            try
            {
                string walletDir = Path.GetFullPath(WalletDir);
                Directory.CreateDirectory(walletDir);
                int port = FreeLoopbackPort();

                // ArgumentList passes a path containing spaces as a single argument. The server
                // listens only on loopback and without RPC login.
                var startInfo = new ProcessStartInfo(_walletRpcPath) { UseShellExecute = false, CreateNoWindow = true };
                foreach (var arg in new[] { "--wallet-dir", walletDir, "--daemon-address", _daemonAddress,
                             "--rpc-bind-ip", "127.0.0.1", "--rpc-bind-port", port.ToString(), "--disable-rpc-login" })
                    startInfo.ArgumentList.Add(arg);
                process = Process.Start(startInfo)!;

                var rpc = new MoneroRpcClient($"http://127.0.0.1:{port}");
                // A server that never answers counts as a failure, and the catch then kills it.
                if (!await rpc.WaitForRpcReadyAsync())
                    throw new InvalidOperationException("monero-wallet-rpc did not answer.");
                await rpc.SendRpcRequestAsync(method, parameters, 120);
                // Recorded only after the wallet call returns, so a failure leaves no entry
                // behind.
                _walletServers[wallet] = (process, rpc);
            }
            catch (Exception ex)
            {
                // On any failure the child is ended if it is still running, the wallet leaves the
                // list, and the panel is cleared if it showed this wallet.
                if (process is { HasExited: false })
                    process.Kill();
                _runningWallets.Remove(wallet);
                if (wallet == _shownWallet)
                    ShowWallet(null);
                CustomMessageBox.Show(this, ex.Message, "Error", MsgBoxButtons.OK, MsgBoxIcon.Error);
                return false;
            }
            finally
            {
                wallet.IsLoading = false;
            }

            // Runs after IsLoading is cleared. Refresh errors are swallowed inside
            // RefreshWalletAsync.
            await RefreshWalletAsync(wallet);
            return true;
        }

        /// <summary>
        /// Binding port 0 lets the operating system pick a free port. The listener is stopped at
        /// once so the wallet server can bind that port.
        /// </summary>
        private static int FreeLoopbackPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private async Task RefreshWalletAsync(WalletModel wallet)
        {
            // No entry means the wallet is still launching or has already stopped.
            if (!_walletServers.TryGetValue(wallet, out var server))
                return;
            try
            {
                // The calls run in sequence. If one throws, the fields set before it keep their
                // new values and the later ones keep their old values.
                wallet.Address = await server.Rpc.GetAddressAsync();
                (wallet.Balance, wallet.UnlockedBalance) = await server.Rpc.GetBalanceAsync();
                wallet.WalletHeight = await server.Rpc.GetHeightAsync();
                wallet.DaemonHeight = await server.Rpc.GetDaemonHeightAsync(_daemonAddress);
                if (wallet == _shownWallet)
                    GridTransfers.ItemsSource = await server.Rpc.GetTransfersAsync();
            }
            catch (Exception)
            {
                // A wallet server that does not answer keeps its last values until the next tick.
            }
        }

        private void ShowWallet(WalletModel? wallet)
        {
            _shownWallet = wallet;
            PanelWallet.DataContext = wallet;
            // Cleared first so the grid never shows the previous wallet's transfers under the new
            // one.
            GridTransfers.ItemsSource = null;
            // The refresh is not awaited, and it catches its own errors.
            if (wallet != null)
                _ = RefreshWalletAsync(wallet);
        }

        private void LstWallets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowWallet(LstWallets.SelectedItem as WalletModel);
        }

        /// <summary>
        /// Stops the wallet (stop_wallet saves it) and ends its server if it is still running.
        /// </summary>
        private void StopWallet(WalletModel wallet)
        {
            // Removed from the list even if it never got a server.
            _runningWallets.Remove(wallet);
            // Because the entry is removed first, a second call for the same wallet returns here
            // without contacting the server again.
            if (!_walletServers.Remove(wallet, out var server))
                return;
            try
            {
                // The client awaits with ConfigureAwait(false), so waiting here does not block it.
                server.Rpc.SendRpcRequestAsync("stop_wallet").GetAwaiter().GetResult();
                // Gives the process up to 10 seconds to exit after stop_wallet. Otherwise the
                // check below kills it.
                server.Process.WaitForExit(10_000);
            }
            catch (Exception)
            {
                // A server that does not answer is ended below.
            }
            if (!server.Process.HasExited)
                server.Process.Kill();
        }

        private string? Ask(string question, bool isPassword = false)
        {
            var dialog = new InputDialog(question, isPassword) { Owner = this };
            return dialog.ShowDialog() == true ? dialog.Answer : null;
        }

        private async void BtnNewWallet_Click(object sender, RoutedEventArgs e)
        {
            string? name = Ask("Name of the new wallet:");
            // The password is asked only after a name is given, and cancelling either prompt
            // aborts.
            string? password = name == null ? null : Ask($"Password for wallet '{name}':", isPassword: true);
            if (name == null || password == null)
                return;

            // The name doubles as the wallet file name inside the wallet directory.
            var wallet = new WalletModel { Name = name, Path = name, WalletPassword = password };
            await AddWalletAsync(wallet, "create_wallet",
                new JObject { ["filename"] = wallet.Path, ["password"] = password, ["language"] = "English" });
        }

        private async void BtnRestoreWallet_Click(object sender, RoutedEventArgs e)
        {
            string? name = Ask("Name of the restored wallet:");
            string? seed = name == null ? null : Ask("Seed words:");
            if (name == null || seed == null)
                return;
            // The prompts come in the order name, seed, restore height, password. Cancelling any
            // of them aborts before a server is launched.
            var yearDialog = new RestoreYearDialog { Owner = this };
            if (yearDialog.ShowDialog() != true)
                return;
            string? password = Ask($"Password for wallet '{name}':", isPassword: true);
            if (password == null)
                return;

            var wallet = new WalletModel { Name = name, Path = name, WalletPassword = password };
            await AddWalletAsync(wallet, "restore_deterministic_wallet", new JObject
            {
                ["filename"] = wallet.Path,
                ["seed"] = seed,
                ["password"] = password,
                ["restore_height"] = yearDialog.SelectedRestoreHeight
            });
        }

        /// <summary>
        /// In Simple mode the new wallet replaces the one shown; once it runs, the list is saved.
        /// </summary>
        private async Task AddWalletAsync(WalletModel wallet, string method, JObject parameters)
        {
            // Simple mode stops the shown wallet first, which saves it, so only one server runs.
            if (!_isMultiMode)
            {
                if (_shownWallet != null)
                    StopWallet(_shownWallet);
                ShowWallet(wallet);
            }
            // A failed launch is not saved, so the file lists only wallets that opened.
            if (!await RunWalletAsync(wallet, method, parameters))
                return;

            _savedWallets.Add(wallet);
            // Only the name, path and password are written. Address, balances and heights are
            // fetched again from the server.
            var saved = _savedWallets.Select(w => new { w.Name, w.Path, w.WalletPassword });
            File.WriteAllText(WalletsFile, SecureBackup.Encrypt(JsonConvert.SerializeObject(saved)));
        }

        private async void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            // Captured once, so switching wallets during the prompts does not change which server
            // sends.
            var wallet = _shownWallet;
            if (wallet == null || !_walletServers.TryGetValue(wallet, out var server))
                return;

            string? address = Ask("Destination address:");
            if (address == null)
                return;
            try
            {
                // Decoding serves only as a format check, and the decoded bytes are discarded.
                MoneroBase58.Decode(address);
            }
            catch (FormatException ex)
            {
                CustomMessageBox.Show(this, ex.Message, "Invalid address", MsgBoxButtons.OK, MsgBoxIcon.Warning);
                return;
            }

            string? amountText = Ask("Amount in XMR:");
            if (amountText == null)
                return;
            // Unparsable input, zero and negative amounts are refused.
            if (!decimal.TryParse(amountText, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal amount) || amount <= 0)
            {
                CustomMessageBox.Show(this, "The amount must be a positive number, such as 1.5.", "Invalid amount",
                    MsgBoxButtons.OK, MsgBoxIcon.Warning);
                return;
            }

            var (result, password) = CustomMessageBox.ShowWithPassword(this,
                $"Send {amount.ToString(CultureInfo.InvariantCulture)} XMR to {address}?", "Confirm send");
            if (result != MsgBoxResult.OK)
                return;
            // The password from the confirmation box must equal the one entered at startup.
            if (password != _masterPassword)
            {
                CustomMessageBox.Show(this, "Invalid Master Password!", "Error", MsgBoxButtons.OK, MsgBoxIcon.Error);
                return;
            }

            try
            {
                // Converts XMR to atomic units, so 1.5 × 10^12 gives 1_500_000_000_000. The cast
                // cuts off digits beyond twelve decimals, and an amount too large for a long
                // throws OverflowException, which is caught below.
                var destination = new JObject { ["amount"] = (long)(amount * 1_000_000_000_000m), ["address"] = address };
                // Pays from account 0. A response without tx_hash shows an empty hash.
                var response = await server.Rpc.SendRpcRequestAsync("transfer",
                    new JObject { ["destinations"] = new JArray(destination), ["account_index"] = 0 }, 120);
                CustomMessageBox.Show(this, $"Sent. Transaction: {response["result"]?["tx_hash"]}", "Sent",
                    MsgBoxButtons.OK, MsgBoxIcon.Info);
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(this, ex.Message, "Error", MsgBoxButtons.OK, MsgBoxIcon.Error);
                return;
            }
            // Refreshes only after a successful send.
            await RefreshWalletAsync(wallet);
        }

        private void BtnCopyAddress_Click(object sender, RoutedEventArgs e)
        {
            if (_shownWallet != null)
                Clipboard.SetText(_shownWallet.Address);
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is down.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object? sender, EventArgs e)
        {
            // Stopped first so no tick refreshes a server that is shutting down. The keys are
            // copied because StopWallet removes entries.
            _refreshTimer.Stop();
            foreach (var wallet in _walletServers.Keys.ToList())
                StopWallet(wallet);
        }
    }
}
