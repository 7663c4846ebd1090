/*
 * Pop-up window that hosts a WinForms WebBrowser and shows a page chosen by a DisplayState.
 * Without a page it closes itself as soon as it loads. Its checkbox stores the user-scoped
 * EnableTips setting.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;

namespace LicenseManager.Windows
{
    /// <summary>
    /// Interaction logic for TipsPopup.xaml
    /// </summary>
    public partial class TipsPopup : Window
    {
        private readonly WinForms.WebBrowser _browser;
        private string _navigateUrl;

        /// <summary>
        /// Chaining to this() creates the browser before the page is chosen; TipsWindow also
        /// enlarges the window to 820 by 520, and any other state leaves no page.
        /// </summary>
        internal TipsPopup(DisplayState type)
            : this()
        {
            switch (type)
            {
                case DisplayState.ApplicationKey:
                    _navigateUrl = "http://www.cytarex.com/post/ApplicationKeyBlurb.aspx";
                    break;
                case DisplayState.TipsWindow:
                    _navigateUrl = "http://www.cytarex.com/post/tips.aspx";
                    this.Width = 820;
                    this.Height = 520;
                    break;
                default:
                    _navigateUrl = null;
                    break;
            }
        }

        /// <summary>
        /// Used alone, this constructor leaves _navigateUrl null, so the window closes on load.
        /// </summary>
        public TipsPopup()
        {
            InitializeComponent();

            _browser = new WinForms.WebBrowser();
            browserHost.Child = _browser;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_navigateUrl == null)
            {
                Close();
                return;
            }
            _browser.ScriptErrorsSuppressed = true;
            _browser.IsWebBrowserContextMenuEnabled = false;
            // Blocks the UI thread for 500 ms before navigating.
            Thread.Sleep(500);
            _browser.Navigate(_navigateUrl);
        }

        private void CheckBoxChecked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            // A checked box turns tips off, because the setting is stored inverted. Save runs even
            // when the sender is not a checkbox with a value.
            if (checkBox != null && checkBox.IsChecked != null)
                LicenseManager.Properties.Settings.Default.EnableTips = !checkBox.IsChecked.Value;
            LicenseManager.Properties.Settings.Default.Save();
        }

        private void ClosePopup(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
