/*
 * Test fixture that runs the Monero daemon and a wallet server as child processes in a fresh
 * temporary directory, shared by every test class in the "regtest" collection. InitializeAsync
 * picks three loopback ports, waits for each server to answer, creates the wallet, mines blocks to
 * its address and waits until the wallet has scanned them. DisposeAsync kills both processes and
 * deletes the directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MoneroCustomWallet.Tests
{
    /// <summary>
    /// The real host on loopback: monerod on a private regtest chain and one monero-wallet-rpc with
    /// one wallet, created through MoneroRpcClient and given 90 mined blocks.
    /// </summary>
    public sealed class RegtestHost : IAsyncLifetime
    {
        /// <summary>
        /// A unique directory per run keeps separate runs from sharing chain or wallet files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "monero-tests-" + Guid.NewGuid().ToString("N"));
        private Process? _daemon;
        private Process? _walletRpc;

        public string DaemonAddress { get; private set; } = "";
        public MoneroRpcClient Wallet { get; private set; } = null!;
        public string Address { get; private set; } = "";

        /// <summary>
        /// Public so tests can obtain a port that has no listener.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public async Task InitializeAsync()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "wallets"));
            // The three ports are for daemon RPC, peer-to-peer and wallet RPC. All are released
            // before either server binds them.
            int daemonPort = FreePort(), p2pPort = FreePort(), walletPort = FreePort();
            DaemonAddress = $"127.0.0.1:{daemonPort}";

            // --offline keeps the regtest chain private to this machine, and difficulty 1 keeps
            // mining quick.
            _daemon = Start("monerod", "--regtest", "--offline", "--fixed-difficulty", "1",
                "--data-dir", Path.Combine(_dir, "chain"), "--rpc-bind-ip", "127.0.0.1",
                "--rpc-bind-port", daemonPort.ToString(), "--p2p-bind-ip", "127.0.0.1",
                "--p2p-bind-port", p2pPort.ToString(), "--no-zmq", "--non-interactive");
            var daemon = new MoneroRpcClient("http://" + DaemonAddress);
            if (!await daemon.WaitForRpcReadyAsync(60))
                throw new InvalidOperationException("monerod did not answer");

            _walletRpc = Start("monero-wallet-rpc", "--wallet-dir", Path.Combine(_dir, "wallets"),
                "--daemon-address", DaemonAddress, "--rpc-bind-ip", "127.0.0.1",
                "--rpc-bind-port", walletPort.ToString(), "--disable-rpc-login");
            Wallet = new MoneroRpcClient($"http://127.0.0.1:{walletPort}");
            if (!await Wallet.WaitForRpcReadyAsync(60))
                throw new InvalidOperationException("monero-wallet-rpc did not answer");

            await Wallet.SendRpcRequestAsync("create_wallet",
                new JObject { ["filename"] = "test", ["password"] = "pw", ["language"] = "English" }, 120);
            Address = await Wallet.GetAddressAsync();
            // Mining is a daemon call, sent through the same client class. Ninety blocks exceed
            // Monero's 60-block lock on mined rewards, so part of the balance is spendable.
            await daemon.SendRpcRequestAsync("generateblocks",
                new JObject { ["amount_of_blocks"] = 90, ["wallet_address"] = Address }, 120);
            // After the explicit refresh, the loop below polls up to 60 times, half a second apart
            // (about 30 seconds), for the wallet height to reach the daemon height. It ends
            // quietly if the heights never match.
            await Wallet.SendRpcRequestAsync("refresh", null, 120);

            // The server's own background refresh may still be part way through the new blocks.
            for (int i = 0; i < 60 && await Wallet.GetHeightAsync() < await daemon.GetDaemonHeightAsync(DaemonAddress); i++)
                await Task.Delay(500);
        }

        /// <summary>
        /// Output and error are read asynchronously and discarded, so a child never blocks on a
        /// full pipe.
        /// </summary>
        private Process Start(string program, params string[] args)
        {
            var psi = new ProcessStartInfo(program)
            {
                WorkingDirectory = _dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (var arg in args)
                psi.ArgumentList.Add(arg);
            var process = Process.Start(psi)!;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// The wallet server is killed before the daemon, with Kill(true) ending each process tree
        /// and a wait of up to 10 seconds for each. Files left locked make the directory delete
        /// fail, and that IOException is ignored.
        /// </summary>
        public Task DisposeAsync()
        {
            foreach (var process in new[] { _walletRpc, _daemon })
            {
                if (process is { HasExited: false })
                {
                    process.Kill(true);
                    process.WaitForExit(10_000);
                }
            }
            try { Directory.Delete(_dir, true); } catch (IOException) { }
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Ties the collection name "regtest" to one shared RegtestHost.
    /// </summary>
    [CollectionDefinition("regtest")]
    public class RegtestCollection : ICollectionFixture<RegtestHost> { }
}
