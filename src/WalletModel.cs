/*
 * Holds one wallet's display state and raises PropertyChanged so bound views refresh. Setters
 * whose values feed computed text also raise a notification for that text, because BalanceShort
 * and SyncDisplay have no setters of their own.
 */
using System.ComponentModel;

namespace MoneroCustomWallet
{
    public class WalletModel : INotifyPropertyChanged
    {
        public string Name { get => _name; set { _name = value; OnProp(nameof(Name)); } }
        /// <summary>
        /// Path and WalletPassword raise no change notification, so bound views do not see later
        /// updates.
        /// </summary>
        public string Path { get; set; }
        public string WalletPassword { get; set; }
        public string Address { get => _address; set { _address = value; OnProp(nameof(Address)); } }

        private string _name = string.Empty;
        private string _address = string.Empty;

        public WalletModel() { Path = string.Empty; WalletPassword = string.Empty; }

        private decimal _balance;
        private decimal _unlockedBalance;
        private long _walletHeight;
        private long _daemonHeight;
        private bool _isLoading;

        public decimal Balance
        {
            get => _balance;
            // BalanceShort is also notified because it is computed from _balance.
            set { _balance = value; OnProp(nameof(Balance)); OnProp(nameof(BalanceShort)); }
        }
        public decimal UnlockedBalance
        {
            get => _unlockedBalance;
            set { _unlockedBalance = value; OnProp(nameof(UnlockedBalance)); }
        }
        public long WalletHeight
        { get => _walletHeight; set { _walletHeight = value; OnProp(nameof(WalletHeight)); OnProp(nameof(SyncDisplay)); } }
        public long DaemonHeight
        { get => _daemonHeight; set { _daemonHeight = value; OnProp(nameof(DaemonHeight)); OnProp(nameof(SyncDisplay)); } }
        public bool IsLoading
        { get => _isLoading; set { _isLoading = value; OnProp(nameof(IsLoading)); } }

        /// <summary>
        /// A zero or negative balance shows empty text; 1.23456 shows "1.2346 XMR".
        /// </summary>
        public string BalanceShort => _balance <= 0 ? "" : $"{_balance:F4} XMR";

        public string SyncDisplay
        {
            get
            {
                if (_daemonHeight <= 0) return "";
                if (_walletHeight <= 0) return "scanning...";

                // With daemon 1000 and wallet 999, left is 1, so "✓" shows.
                long left = _daemonHeight - _walletHeight;

                if (left <= 1) return "✓";

                // With daemon 1000 and wallet 500, pct is 50, shown as "50.0%".
                double pct = (double)_walletHeight / _daemonHeight * 100.0;

                // Progress below 1% still shows "scanning..." rather than "0.x%".
                if (pct < 1) return "scanning...";

                return $"{pct:F1}%";
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnProp(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
