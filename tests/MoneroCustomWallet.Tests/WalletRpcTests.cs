/*
 * Integration tests that run MoneroRpcClient against the shared regtest host. They check the
 * address, the balance conversion, sync height, transfer order, a pending send, the RPC error
 * message and behaviour on a port with no listener.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MoneroCustomWallet.Tests
{
    [Collection("regtest")]
    public class WalletRpcTests
    {
        private readonly RegtestHost _host;

        public WalletRpcTests(RegtestHost host)
        {
            _host = host;
            // Fixes formatting such as "-1.000000 XMR" regardless of the machine's culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public async Task ReadingTheWalletGivesAddressBalanceAndSyncedHeight()
        {
            // A standard Monero address has 95 characters.
            Assert.Equal(95, (await _host.Wallet.GetAddressAsync()).Length);

            var raw = await _host.Wallet.SendRpcRequestAsync("get_balance", new JObject { ["account_index"] = 0 });
            var (balance, unlocked) = await _host.Wallet.GetBalanceAsync();
            // The raw balance is in atomic units, so dividing by 10^12 must give the client's
            // decimal exactly.
            Assert.Equal(raw["result"]!["balance"]!.Value<long>() / 1_000_000_000_000m, balance);
            Assert.True(balance > 0);
            Assert.True(unlocked <= balance);

            await _host.Wallet.SendRpcRequestAsync("refresh", null, 120);
            // Right after an explicit refresh, the wallet height must equal the daemon height.
            Assert.Equal(await _host.Wallet.GetDaemonHeightAsync(_host.DaemonAddress), await _host.Wallet.GetHeightAsync());
        }

        [Fact]
        public async Task TransfersHoldTheBlockRewardsNewestFirst()
        {
            var transfers = await _host.Wallet.GetTransfersAsync();

            var incoming = transfers.Where(t => t.Direction == "in").ToList();
            Assert.NotEmpty(incoming);
            Assert.All(incoming, t => Assert.True(t.Amount > 0 && t.Height > 0));
            // The list as returned must already be ordered newest first by timestamp.
            Assert.Equal(transfers.OrderByDescending(t => t.Timestamp), transfers);
        }

        [Fact]
        public async Task SendShowsAsPendingOutgoingAmount()
        {
            byte[] decoded = MoneroBase58.Decode(_host.Address);
            Assert.Equal(69, decoded.Length);
            Assert.Equal(18, decoded[0]);

            // Sends 10^12 atomic units, one XMR, to the wallet's own address. The transfer then
            // appears as pending, with a negative amount to six places.
            var destination = new JObject { ["amount"] = 1_000_000_000_000L, ["address"] = _host.Address };
            var sent = await _host.Wallet.SendRpcRequestAsync("transfer",
                new JObject { ["destinations"] = new JArray(destination), ["account_index"] = 0 }, 120);

            string txHash = sent["result"]!["tx_hash"]!.ToString();
            var pending = Assert.Single(await _host.Wallet.GetTransfersAsync(),
                t => t.TxId == txHash && t.Direction == "pending");
            Assert.Equal("-1.000000 XMR", pending.AmountDisplay);
        }

        [Fact]
        public async Task UnknownMethodThrowsTheRpcError()
        {
            // -32601 is the JSON-RPC code for an unknown method. ThrowsAsync requires the exact
            // type Exception.
            var error = await Assert.ThrowsAsync<Exception>(() => _host.Wallet.SendRpcRequestAsync("no_such_method"));
            Assert.StartsWith("RPC [-32601]:", error.Message);
        }

        [Fact]
        public async Task ClosedPortIsNotReadyHasNoHeightAndFailsTransfers()
        {
            // The live server answers within the short wait.
            Assert.True(await _host.Wallet.WaitForRpcReadyAsync(2));

            int port = RegtestHost.FreePort();
            var closed = new MoneroRpcClient($"http://127.0.0.1:{port}");
            var clock = Stopwatch.StartNew();
            // The freshly released port has no listener, so readiness fails, and the clock check
            // bounds how long that takes.
            Assert.False(await closed.WaitForRpcReadyAsync(2));
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(5));

            // Height falls back to 0 without throwing, while reading transfers throws
            // HttpRequestException.
            Assert.Equal(0, await closed.GetDaemonHeightAsync($"127.0.0.1:{port}"));
            await Assert.ThrowsAsync<HttpRequestException>(() => closed.GetTransfersAsync());
        }
    }
}
