using System.Windows;
using System.Windows.Input;

namespace MoneroCustomWallet
{
    /// <summary>
    /// Custom input dialog
    /// </summary>
    public partial class InputDialog : Window
    {
        private readonly bool _isPassword;
        private readonly bool _isComboBox;

        /// <summary>
        /// Gets the user's answer - text, password, or selected item depending on dialog type
        /// </summary>
        public string Answer
        {
            // Which control is read depends on the constructor that was used; the other inputs are
            // hidden and ignored.
            get
            {
                // With no selection, for example an empty item list, this returns an empty string
                // rather than null.
                if (_isComboBox)
                    return CmbInput.SelectedItem?.ToString() ?? "";
                if (_isPassword)
                    return PbInput.Password;
                return TxtInput.Text;
            }
        }

        /// <summary>
        /// Creates a new input dialog
        /// </summary>
        /// <param name="question">The question to display to the user</param>
        /// <param name="isPassword">True to use password masking (for sensitive input)</param>
        public InputDialog(string question, bool isPassword = false)
        {
            // The controls exist only after InitializeComponent, so every assignment below must
            // come after it.
            InitializeComponent();
            TxtPrompt.Text = question;
            TxtDialogTitle.Text = isPassword ? "Password Required" : "Input Required";
            _isPassword = isPassword;
            _isComboBox = false;
            
            if (isPassword)
            {
                // Only one input is ever visible, so Answer reads from the control the user
                // actually sees.
                TxtInput.Visibility = Visibility.Collapsed;
                PbInput.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Creates a new dropdown selection dialog
        /// </summary>
        /// <param name="question">The question/prompt to display</param>
        /// <param name="items">Array of options to choose from</param>
        /// <param name="defaultIndex">Default selected index</param>
        public InputDialog(string question, string[] items, int defaultIndex = 0)
        {
            InitializeComponent();
            TxtPrompt.Text = question;
            TxtDialogTitle.Text = "Select Option";
            _isPassword = false;
            _isComboBox = true;
            
            // Show combobox, hide text inputs
            TxtInput.Visibility = Visibility.Collapsed;
            CmbInput.Visibility = Visibility.Visible;
            
            // Populate items
            foreach (var item in items)
            {
                CmbInput.Items.Add(item);
            }
            
            // An empty array leaves the box with no selection. Guarding here avoids setting an
            // index into an empty list.
            if (items.Length > 0)
            {
                // An index past the end falls back to the first item; for example, defaultIndex 5
                // with 3 items selects index 0.
                CmbInput.SelectedIndex = defaultIndex < items.Length ? defaultIndex : 0;
            }
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult already closes a dialog opened with ShowDialog, so ShowDialog
            // returns true and the caller can then read Answer.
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
