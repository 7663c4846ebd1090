/*
 * Shows a read-only sample of client code for one product and lets the user copy it to the
 * clipboard. The constructor stores the product and renders a sample at once. Changing the combo
 * box selection re-renders the sample. UpdateCodeDisplay picks the "Check" sample or the
 * "Validate" sample from the selected item's text. Both sample builders paste the product's
 * application secret, name and public key into string literals.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvalix.Licensing.Domain;

namespace LicenseManager
{
    /// <summary>
    /// Interaction logic for CodeSampleWindow.xaml
    /// </summary>
    public partial class CodeSampleWindow : Window
    {
        /// <summary>
        /// Read by both sample builders. It is null only until the constructor assigns it.
        /// </summary>
        private Product _product;

        public CodeSampleWindow(Product product)
        {
            InitializeComponent();
            this._product = product;
            // This must come after _product is set, because the sample builders read its fields.
            UpdateCodeDisplay();
        }

        /// <summary>
        /// Gets Validate License Sample Code
        /// </summary>
        string GetValidateLicenseSample()
        {
            // The public key matches the product's algorithm: the strong key when StrongAlgorithm
            // is true, otherwise the weak key. The secret is emitted as Base64 text that the
            // sample decodes back to bytes.
            return
                "static void Validate()\r\n"
                + "{\r\n"
                + "    byte[] applicationSecret = "
                + "Convert.FromBase64String(\""
                + _product.ApplicationSecret
                + "\");\r\n" +
                "    string publicKey = \""
                + (_product.StrongAlgorithm ? 
                   this._product.StrongPublicKey : this._product.WeakPublicKey) +
                "\";\r\n" +
                "    byte[] remarks;\r\n"
                + "    string productName = \""
                + _product.Name + "\";\r\n"
                + "}";
        }

        /// <summary>
        /// Gets Check License Sample code
        /// </summary>
        /// <returns>sample code</returns>
        string GetCheckLicenseSample()
        {
            // The generated useStrongCheck literal is the same flag that chose the key above, so
            // the sample constructs its validator consistently with that key.
            return
                  "static void CheckLicense()\r\n"
                + "{\r\n"
                + "    byte[] applicationSecret = "
                + "Convert.FromBase64String(\""
                + _product.ApplicationSecret
                + "\");\r\n"
                + "    string publicKey = \""
                + (_product.StrongAlgorithm ? 
                    this._product.StrongPublicKey : this._product.WeakPublicKey) +
                "\";\r\n" +
                "    string productName = \""
                + _product.Name + "\";\r\n"
                + "    bool useStrongCheck = " + (_product.StrongAlgorithm ? "true" : "false") + ";\r\n"
                + "    LicenseValidator validator = new LicenseValidator("
                + "productName, publicKey, applicationSecret, useStrongCheck);\r\n"
                + "}";
        }

        private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Clipboard.SetText(this.CodeBox.Text);
            MessageBox.Show("Copied Code to Clipboard");
        }

        private void cmbCheckOrValidate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This guard skips rendering while no product is set, since both builders dereference
            // _product.
            if (this._product == null)
            {
                return;
            }

            UpdateCodeDisplay();
        }

        private void UpdateCodeDisplay()
        {
            // This assumes the selected item is a ComboBoxItem. Only content equal to "Check"
            // gives the check sample; any other item falls through to the validate sample.
            if (((ComboBoxItem) (LanguageSelector.SelectedItem)).Content.ToString() == "Check")
            {
                this.CodeBox.Text = GetCheckLicenseSample();
            }
            else
            {
                this.CodeBox.Text = GetValidateLicenseSample();
            }
        }
    }
}
