/*
 * Modal window that lets the user pick between two modes. Each card click records the choice in
 * IsMultiMode and sets DialogResult to true, while the close button sets it to false, so callers
 * should read IsMultiMode only after a true result. Two hover handlers swap a card Border's
 * background between a lighter and a darker gray.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace MoneroCustomWallet
{
    public partial class ModeSelectDialog : Window
    {
        /// <summary>
        /// Defaults to false, so a closed dialog leaves the property reading as simple mode.
        /// </summary>
        public bool IsMultiMode { get; private set; }

        public ModeSelectDialog()
        {
            InitializeComponent();
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void BtnSimple_Click(object sender, MouseButtonEventArgs e)
        {
            IsMultiMode = false;
            // Setting DialogResult on a window shown with ShowDialog closes it, so the mode must
            // be assigned before this line.
            DialogResult = true;
        }

        private void BtnMulti_Click(object sender, MouseButtonEventArgs e)
        {
            IsMultiMode = true;
            DialogResult = true;
        }

        private void Card_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is System.Windows.Controls.Border b)
                b.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x25, 0x25, 0x25));
        }

        private void Card_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is System.Windows.Controls.Border b)
                b.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x1A, 0x1A, 0x1A));
        }
    }
}
