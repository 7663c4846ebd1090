/*
 * Window that shows the stored license, accepts a replacement or starts a trial, and opens the
 * main screen that matches the license edition. The constructor checks the current license once,
 * shows its raw text, and enables the trial button only for an expired trial. OK validates the
 * entered text with a new validator and saves it unless it is Invalid. It then opens MainWindow
 * for a Professional edition or MainScreen otherwise, unless the owner already is that kind of
 * window.
 */
using System.Windows;
using Jalvalix.Licensing.Validation;

namespace LicenseManager
{
    /// <summary>
    /// Interaction logic for LicensePopup.xaml
    /// </summary>
    public partial class LicensePopup : Window
    {
        protected LicenseState currentState;
        /// <summary>
        /// Used only for the constructor's check; the button handlers each create their own
        /// validator.
        /// </summary>
        protected LicenseValidator validator = LicenseSupport.CreateLicenseValidator();
        private string displayText;
        private string statusText;
        private string _rawLic = string.Empty;

        public LicensePopup()
        {
            InitializeComponent();
            LicenseValidationResult result = validator.CheckLicense();
            currentState = result.State;
            // Blank raw data leaves the text box as the XAML set it and _rawLic empty.
            if(!string.IsNullOrWhiteSpace(result.RawLicenseData))
            {
                _rawLic = result.RawLicenseData;
                licenseTextBox.Text = _rawLic;
            }

            activateButton.IsEnabled = false;
            // An Invalid state with TrialExpired among the issues enables the trial button; an
            // Invalid state for any other reason leaves it disabled.
            if (currentState == LicenseState.Invalid && result.Issues.Contains(LicenseIssue.TrialExpired))
            { 
                activateButton.IsEnabled = true;
            }
        }

        protected string GetDisplayText()
        {
            return displayText;
        }

        protected void SetDisplayText(string value)
        {
            displayText = value;
        }

        protected string GetStatusText()
        {
            return statusText;
        }

        protected void SetStatusText(string value)
        {
            statusText = value;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void activateButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseValidationResult result = LicenseSupport.CreateLicenseValidator().ActivateTrial(7);
            // The trial license text replaces whatever the box held; this handler does not call
            // SaveLicense before closing.
            licenseTextBox.Text = result.RawLicenseData;
            _rawLic = licenseTextBox.Text;
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {

            LicenseValidator licenseValidator = LicenseSupport.CreateLicenseValidator();
            LicenseValidationResult result = licenseValidator.CheckLicense(licenseTextBox.Text);
            // Any state other than Invalid is accepted and saved.
            if (result.State == LicenseState.Invalid)
            {
                MessageBox.Show("This license is invalid please try another license", "New Licence",
                                MessageBoxButton.OK);
            }
            else
            {
                licenseValidator.SaveLicense(licenseTextBox.Text);

                // An edition check decides which screen to open; for example, a Professional
                // license entered from a popup owned by MainWindow opens nothing new and just
                // closes the popup.
                if (licenseValidator.IsEdition("Professional") && !(Owner is MainWindow))
                {
                    MainWindow window = new MainWindow();
                    window.Show();
                }
                if(!licenseValidator.IsEdition("Professional") && !(Owner is MainScreen))
                {
                    MainScreen window = new MainScreen();
                    window.Show();
                }
                Close();
            }
            // Records the checked state whether the license was rejected or accepted.
            currentState = result.State;
        }
    }
}
