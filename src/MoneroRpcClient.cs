/*
 * Talks JSON-RPC 2.0 to a wallet RPC endpoint over HTTP and turns the replies into plain values.
 * SendRpcRequestAsync is the shared path: it builds the request body, posts to the endpoint's
 * /json_rpc path under a per-call timeout, and throws on an HTTP failure or an "error" member. The
 * typed helpers therefore only read "result" and fall back to defaults when fields are missing.
 * Amounts arrive in atomic units and are divided by 10^12 into XMR. GetDaemonHeightAsync queries a
 * separate daemon address and swallows every failure, and TransferEntry holds one transfer plus
 * display strings for binding.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace MoneroCustomWallet
{
    public class MoneroRpcClient
    {
        /// <summary>
        /// One client is reused for every call; its 15-minute Timeout is only an upper bound,
        /// because each request also carries its own shorter cancellation timeout.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly string _rpcUrl;

        public MoneroRpcClient(string rpcUrl)
        {
            _httpClient = new HttpClient();
            _httpClient.Timeout = TimeSpan.FromMinutes(15);
            _rpcUrl = rpcUrl;
        }

        public async Task<JObject> SendRpcRequestAsync(string method, JObject? parameters = null, int timeoutSeconds = 30)
        {
            JObject body = new JObject { ["jsonrpc"] = "2.0", ["id"] = "0", ["method"] = method };
            
            if (parameters != null)
                body["params"] = parameters;

            var content = new StringContent(body.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json");
            // Appends the path only when it is missing; a base URL ending in '/' has the slash
            // trimmed first so no double slash appears.
            string url = _rpcUrl.EndsWith("/json_rpc") ? _rpcUrl : _rpcUrl.TrimEnd('/') + "/json_rpc";

            // Cancelling this token ends the request with an exception after timeoutSeconds, which
            // WaitForRpcReadyAsync relies on to fail fast.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds));
            
            var response = await _httpClient.PostAsync(url, content, cts.Token).ConfigureAwait(false);
            // The body is read before the status check so the server's text can go into the HTTP
            // error message.
            string json  = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"HTTP {(int)response.StatusCode}: {json}");

            var parsed = JObject.Parse(json);
            // JSON-RPC failures come back with a success status, so the error object must be
            // checked separately; code and message fall back to "0" and "Unknown RPC Error".
            if (parsed["error"] != null)
            {
                string msg = parsed["error"]?["message"]?.ToString() ?? "Unknown RPC Error";
                string code = parsed["error"]?["code"]?.ToString() ?? "0";
                throw new Exception($"RPC [{code}]: {msg}");
            }

            return parsed;
        }

        public async Task<long> GetHeightAsync()
        {
            var resp = await SendRpcRequestAsync("get_height", null, 10).ConfigureAwait(false);
            // Returns 0 when the field is absent rather than throwing.
            return resp["result"]?["height"]?.Value<long>() ?? 0;
        }

        public async Task<(decimal balance, decimal unlockedBalance)> GetBalanceAsync()
        {
            var parameters = new JObject { ["account_index"] = 0 };
            var resp = await SendRpcRequestAsync("get_balance", parameters, 15).ConfigureAwait(false);
            
            long atomicBalance = resp["result"]?["balance"]?.Value<long>() ?? 0;
            long atomicUnlocked = resp["result"]?["unlocked_balance"]?.Value<long>() ?? 0;

            // Divides by 10^12 in decimal, so 1500000000000 atomic units become exactly 1.5.
            return (
                atomicBalance / 1000000000000m,
                atomicUnlocked / 1000000000000m
            );
        }

        public async Task<string> GetAddressAsync()
        {
            var parameters = new JObject { ["account_index"] = 0 };
            var resp = await SendRpcRequestAsync("get_address", parameters, 10).ConfigureAwait(false);
            // A missing address yields the literal placeholder text, not null.
            return resp["result"]?["address"]?.ToString() ?? "Unknown Address";
        }

        public async Task<List<TransferEntry>> GetTransfersAsync()
        {
            var list = new List<TransferEntry>();
            var parameters = new JObject
            {
                ["in"]            = true,
                ["out"]           = true,
                ["pending"]       = true,
                ["pool"]          = true,
                ["failed"]        = false,
                ["account_index"] = 0
            };

            // Uses the default 30-second timeout, which is longer than the other helpers use,
            // since the history can be large.
            var resp   = await SendRpcRequestAsync("get_transfers", parameters).ConfigureAwait(false);
            var result = resp["result"];
            if (result == null) return list;

            ParseTransferArray(result["in"],      "in",      list);
            ParseTransferArray(result["out"],     "out",     list);
            ParseTransferArray(result["pending"], "pending", list);
            ParseTransferArray(result["pool"],    "pool",    list);

            // Sorts all categories together by Timestamp, newest first; entries without a
            // timestamp carry the Unix epoch and end up last.
            list.Sort((a, b) => b.Timestamp.CompareTo(a.Timestamp));
            return list;
        }

        public async Task<long> GetDaemonHeightAsync(string daemonAddress)
        {
            try
            {
                // Always uses plain http and does not check the HTTP status; a non-JSON body makes
                // Parse throw and lands in the catch.
                string url = "http://" + daemonAddress + "/json_rpc";
                var body = new JObject { ["jsonrpc"] = "2.0", ["id"] = "0", ["method"] = "get_info" };
                var content = new StringContent(body.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json");

                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                
                var response = await _httpClient.PostAsync(url, content, cts.Token).ConfigureAwait(false);
                string json  = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var resp = JObject.Parse(json);
                
                return resp["result"]?["height"]?.Value<long>() ?? 0;
            }
            catch
            {
                // Any failure, including a timeout or bad JSON, returns 0, so callers cannot tell
                // an unreachable daemon from a missing height.
                return 0;
            }
        }

        public async Task<bool> WaitForRpcReadyAsync(int maxWaitSeconds = 30)
        {
            var sw = Stopwatch.StartNew();
            // Elapsed time is checked only before each attempt, so with the 3-second request
            // timeout and the 500 ms pause the total wait can exceed maxWaitSeconds by a few
            // seconds.
            while (sw.Elapsed.TotalSeconds < maxWaitSeconds)
            {
                try
                {
                    await SendRpcRequestAsync("get_version", null, 3).ConfigureAwait(false);
                    return true;
                }
                catch
                {
                    await Task.Delay(500).ConfigureAwait(false);
                }
            }
            return false;
        }

        /// <summary>
        /// Appends one TransferEntry per array element, tagged with dir; a null array adds nothing,
        /// and any missing field takes a zero or empty default.
        /// </summary>
        private static void ParseTransferArray(JToken? arr, string dir, List<TransferEntry> list)
        {
            if (arr == null) return;

            foreach (var item in arr)
            {
                list.Add(new TransferEntry
                {
                    TxId          = item["txid"]?.ToString() ?? "",
                    Direction     = dir,
                    Amount        = (item["amount"]?.Value<long>() ?? 0) / 1000000000000m,
                    Fee           = (item["fee"]?.Value<long>() ?? 0) / 1000000000000m,
                    Height        = item["height"]?.Value<long>() ?? 0,
                    Confirmations = item["confirmations"]?.Value<long>() ?? 0,
                    Timestamp     = DateTimeOffset.FromUnixTimeSeconds(item["timestamp"]?.Value<long>() ?? 0).LocalDateTime,
                    Address       = item["address"]?.ToString() ?? ""
                });
            }
        }
    }

    public class TransferEntry
    {
        public string TxId          { get; set; } = "";
        public string Direction     { get; set; } = "";
        public decimal Amount       { get; set; }
        public decimal Fee          { get; set; }
        public long Height          { get; set; }
        public long Confirmations   { get; set; }
        public System.DateTime Timestamp { get; set; }
        public string Address       { get; set; } = "";

        /// <summary>
        /// Maps the four direction tags used by GetTransfersAsync to labels; any other tag is shown
        /// as it is.
        /// </summary>
        public string DirectionDisplay => Direction switch
        {
            "in"      => "↓ Received",
            "out"     => "↑ Sent",
            "pending" => "⏳ Pending",
            "pool"    => "⏳ Pool",
            _         => Direction
        };

        public string AmountDisplay
        {
            get
            {
                // Outgoing and pending transfers get a minus sign and incoming and pool transfers
                // get a plus; F6 rounds to six decimals.
                string sign = Direction == "out" || Direction == "pending" ? "-" : "+";
                return $"{sign}{Amount:F6} XMR";
            }
        }

        public string FeeDisplay => Fee > 0 ? $"{Fee:F6}" : "—";
        public string DateDisplay => Timestamp.ToString("yyyy-MM-dd HH:mm");
        /// <summary>
        /// IDs longer than 16 chars show the first 8 and last 8 around "..."; shorter ones are
        /// shown whole.
        /// </summary>
        public string TxIdShort => TxId.Length > 16
            ? TxId[..8] + "..." + TxId[^8..]
            : TxId;
        /// <summary>
        /// Zero, the parse default, is shown as a dash.
        /// </summary>
        public string HeightDisplay => Height > 0 ? Height.ToString("N0") : "—";
        public string ConfirmationsDisplay => Confirmations > 0 ? Confirmations.ToString("N0") : "—";
    }
}
