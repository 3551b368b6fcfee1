/*
 * Unit tests for the display properties of WalletModel and TransferEntry, the SecureBackup round
 * trip and the input checks of MoneroBase58, none of which need a running server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using Xunit;

namespace MoneroCustomWallet.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test formats numbers such as "75.0%"
        /// the same way on any machine.
        /// </summary>
        public ModelTests() => CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        [Fact]
        public void SyncDisplayFollowsTheHeights()
        {
            var wallet = new WalletModel();
            Assert.Equal("", wallet.SyncDisplay);

            // With the daemon at 2000, wallet height 10 still reads as scanning and 1500 reads
            // 1500/2000 = 75.0%. 1999, one block below the daemon, already shows the check mark.
            wallet.DaemonHeight = 2000;
            Assert.Equal("scanning...", wallet.SyncDisplay);
            wallet.WalletHeight = 10;
            Assert.Equal("scanning...", wallet.SyncDisplay);
            wallet.WalletHeight = 1500;
            Assert.Equal("75.0%", wallet.SyncDisplay);
            wallet.WalletHeight = 1999;
            Assert.Equal("✓", wallet.SyncDisplay);
        }

        [Fact]
        public void BalanceShortAndItsChangeNotices()
        {
            var wallet = new WalletModel();
            var changed = new List<string?>();
            wallet.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            Assert.Equal("", wallet.BalanceShort);

            // 1.23456 is shown rounded to four decimals, 1.2346.
            wallet.Balance = 1.23456m;
            Assert.Equal("1.2346 XMR", wallet.BalanceShort);
            Assert.Contains(nameof(WalletModel.BalanceShort), changed);

            changed.Clear();
            wallet.WalletHeight = 5;
            Assert.Contains(nameof(WalletModel.SyncDisplay), changed);
            changed.Clear();
            wallet.DaemonHeight = 6;
            Assert.Contains(nameof(WalletModel.SyncDisplay), changed);
        }

        [Fact]
        public void TransferEntryDisplays()
        {
            // A 64-character id is shortened to its first and last eight characters, while "abc"
            // stays whole.
            var txId = new string('a', 28) + new string('b', 28) + "12345678";
            Assert.Equal("aaaaaaaa...12345678", new TransferEntry { TxId = txId }.TxIdShort);
            Assert.Equal("abc", new TransferEntry { TxId = "abc" }.TxIdShort);

            // Missing fee, height and confirmations show a dash, and an unrecognised direction is
            // shown as given.
            var empty = new TransferEntry { Direction = "block" };
            Assert.Equal("—", empty.FeeDisplay);
            Assert.Equal("—", empty.HeightDisplay);
            Assert.Equal("—", empty.ConfirmationsDisplay);
            Assert.Equal("block", empty.DirectionDisplay);
        }

        [Fact]
        public void SecureBackupRoundTripsAndDetectsChanges()
        {
            const string text = "[{\"Name\":\"Кошелёк €\"}]";
            string first = SecureBackup.Encrypt(text);
            Assert.Equal(text, SecureBackup.Decrypt(first));
            // Encrypting the same text twice gives different output.
            Assert.NotEqual(first, SecureBackup.Encrypt(text));

            byte[] changed = Convert.FromBase64String(first);
            // Flips one bit 17 bytes from the end of the decoded blob. Decrypt must notice the
            // change and throw.
            changed[^17] ^= 1;
            Assert.ThrowsAny<CryptographicException>(() => SecureBackup.Decrypt(Convert.ToBase64String(changed)));
        }

        [Fact]
        public void Base58RefusesWhatNoAddressHolds()
        {
            // Empty input decodes to nothing, while "1" and "10" are refused.
            Assert.Empty(MoneroBase58.Decode(""));
            Assert.Throws<FormatException>(() => MoneroBase58.Decode("1"));
            Assert.Throws<FormatException>(() => MoneroBase58.Decode("10"));
        }
    }
}
