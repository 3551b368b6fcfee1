/*
 * Lets the user choose a year and turns it into an approximate blockchain height to start wallet
 * sync from. The year labels and heights live in one static map that fills the combo box. Every
 * selection change copies the matching height into SelectedRestoreHeight and updates the info
 * text, and OK refreshes it once more before closing with DialogResult true.
 */
using System.Windows;
using System.Collections.Generic;
using System.Windows.Input;

namespace MoneroCustomWallet
{
    public partial class RestoreYearDialog : Window
    {
        /// <summary>
        /// Keys are exactly the strings shown in the combo box, so UpdateHeightInfo can look the
        /// height up from the selected item.
        /// </summary>
        private static readonly Dictionary<string, long> YearToHeight = new()
        {
            { "2014 (April — launch)", 0 },
            { "2015",                  300_000 },
            { "2016",                  800_000 },
            { "2017",                 1_220_000 },
            { "2018",                 1_460_000 },
            { "2019",                 1_720_000 },
            { "2020",                 1_990_000 },
            { "2021",                 2_250_000 },
            { "2022",                 2_515_000 },
            { "2023",                 2_780_000 },
            { "2024",                 3_040_000 },
            { "2025",                 3_305_000 },
            { "2026",                 3_565_000 },
        };

        public long SelectedRestoreHeight { get; private set; }

        public RestoreYearDialog()
        {
            InitializeComponent();

            foreach (var kv in YearToHeight)
                CmbYear.Items.Add(kv.Key);

            // Selects the last item added; the handler is attached afterwards, so UpdateHeightInfo
            // is called directly to show the initial height.
            CmbYear.SelectedIndex = CmbYear.Items.Count - 1;
            CmbYear.SelectionChanged += CmbYear_SelectionChanged;
            UpdateHeightInfo();
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void CmbYear_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateHeightInfo();
        }

        private void UpdateHeightInfo()
        {
            // With no selection or an unknown key nothing changes, and SelectedRestoreHeight keeps
            // its previous value, which is 0 at first. For example, "2020" gives 1,990,000 and the
            // text "≈ 1,990,000", using the current culture's separators.
            if (CmbYear.SelectedItem is string key &&
                YearToHeight.TryGetValue(key, out long h))
            {
                SelectedRestoreHeight = h;
                TxtHeightInfo.Text = $"Sync will start from block ≈ {h:N0}";
            }
        }

        /// <summary>
        /// Re-reads the selection so the returned height matches what is shown, even if no change
        /// event fired.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            UpdateHeightInfo();
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
