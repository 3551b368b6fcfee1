/*
 * Shows a modal message dialog with an icon, a chosen set of buttons and, optionally, a password
 * field, then reports which button closed it. The static Show and ShowWithPassword methods build
 * an instance, set the title and message, configure the icon and buttons, and block on ShowDialog.
 * After that they read back Result and EnteredPassword. Each button handler stores its result
 * before calling Close. A dialog closed any other way keeps the default Cancel result.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace MoneroCustomWallet
{
    public partial class CustomMessageBox : Window
    {
        /// <summary>
        /// Starts as Cancel, so a window closed without any button handler running still reports
        /// Cancel.
        /// </summary>
        public MsgBoxResult Result { get; private set; } = MsgBoxResult.Cancel;
        /// <summary>
        /// Stays empty unless OK is clicked while the password panel is visible, so it is always
        /// empty for dialogs built by Show.
        /// </summary>
        public string EnteredPassword { get; private set; } = "";

        /// <summary>
        /// Private, so instances come only from Show or ShowWithPassword.
        /// </summary>
        private CustomMessageBox()
        {
            InitializeComponent();
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // WPF's DragMove requires the left button to be down, so other mouse buttons are
            // ignored here.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// Display a styled message box
        /// </summary>
        public static MsgBoxResult Show(Window owner, string message, string title = "MyMonero", 
            MsgBoxButtons buttons = MsgBoxButtons.OK, MsgBoxIcon icon = MsgBoxIcon.Info)
        {
            // The nested initializers set Text on the named elements that InitializeComponent
            // already created in the constructor.
            var msgBox = new CustomMessageBox
            {
                Owner = owner,
                TxtTitle = { Text = title },
                TxtMessage = { Text = message }
            };
            
            msgBox.SetIcon(icon);
            msgBox.SetButtons(buttons);
            
            // Blocks until a handler calls Close, so Result is final when it is read.
            msgBox.ShowDialog();
            return msgBox.Result;
        }

        /// <summary>
        /// Display message box with password input
        /// </summary>
        public static (MsgBoxResult Result, string Password) ShowWithPassword(Window owner, string message, 
            string title = "Confirm", string passwordLabel = "Enter Master Password:")
        {
            var msgBox = new CustomMessageBox
            {
                Owner = owner,
                TxtTitle = { Text = title },
                TxtMessage = { Text = message }
            };
            
            msgBox.SetIcon(MsgBoxIcon.Security);
            msgBox.SetButtons(MsgBoxButtons.OKCancel);
            // Only the label changes; clicking it still yields MsgBoxResult.OK through
            // BtnOK_Click.
            msgBox.BtnOK.Content = "Confirm";
            
            // Show password panel
            msgBox.PanelPassword.Visibility = Visibility.Visible;
            msgBox.TxtPasswordLabel.Text = passwordLabel;
            
            msgBox.ShowDialog();
            // The password is empty when the dialog ends with Cancel or the close button.
            return (msgBox.Result, msgBox.EnteredPassword);
        }

        private void SetIcon(MsgBoxIcon icon)
        {
            // Any value not listed falls back to the info glyph.
            TxtIcon.Text = icon switch
            {
                MsgBoxIcon.Info => "ℹ",
                MsgBoxIcon.Warning => "⚠",
                MsgBoxIcon.Error => "✖",
                MsgBoxIcon.Question => "?",
                MsgBoxIcon.Security => "🔒",
                _ => "ℹ"
            };

            // Warning gets amber and Error gets red. Info, Question, Security and any other value
            // share the orange RGB(255,102,0).
            TxtIcon.Foreground = icon switch
            {
                MsgBoxIcon.Warning => new SolidColorBrush(Color.FromRgb(255, 170, 0)),
                MsgBoxIcon.Error => Brushes.Red,
                _ => new SolidColorBrush(Color.FromRgb(255, 102, 0))
            };
        }

        private void SetButtons(MsgBoxButtons buttons)
        {
            // Each case sets all four buttons, so the earlier state never leaks through. A value
            // matching no case leaves the visibilities as they were.
            switch (buttons)
            {
                case MsgBoxButtons.OK:
                    BtnOK.Visibility = Visibility.Visible;
                    BtnYes.Visibility = Visibility.Collapsed;
                    BtnNo.Visibility = Visibility.Collapsed;
                    BtnCancel.Visibility = Visibility.Collapsed;
                    break;

                case MsgBoxButtons.YesNo:
                    BtnOK.Visibility = Visibility.Collapsed;
                    BtnYes.Visibility = Visibility.Visible;
                    BtnNo.Visibility = Visibility.Visible;
                    BtnCancel.Visibility = Visibility.Collapsed;
                    break;

                case MsgBoxButtons.OKCancel:
                    BtnOK.Visibility = Visibility.Visible;
                    BtnYes.Visibility = Visibility.Collapsed;
                    BtnNo.Visibility = Visibility.Collapsed;
                    BtnCancel.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            Result = MsgBoxResult.OK;
            // The panel's visibility is the only marker of password mode, so the box is read only
            // for ShowWithPassword dialogs.
            if (PanelPassword.Visibility == Visibility.Visible)
            {
                EnteredPassword = PbPassword.Password;
            }
            Close();
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            Result = MsgBoxResult.Yes;
            Close();
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            Result = MsgBoxResult.No;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = MsgBoxResult.Cancel;
            Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing from the title bar reports the same result as the Cancel button.
            Result = MsgBoxResult.Cancel;
            Close();
        }
    }
}
