/*
 * Click handlers for buttons inside the product list's item template. Each handler reads the
 * Product from the button's CommandParameter and opens a modal edit or code-sample window, or
 * copies the product's private key string to the clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Automation;

using Jalvalix.Licensing.Domain;

namespace LicenseManager.ResourceDictionaries
{
    /// <summary>
    /// Interaction logic for ListBoxStyles.xaml
    /// </summary>
    internal partial class ListBoxStyles : ResourceDictionary
    {
        public ListBoxStyles()
        {
            InitializeComponent();
        }

        private void HandleOnProductClick(object sender, RoutedEventArgs e)
        {
            // A sender that is not a Button is ignored and the event is left unhandled; marking it
            // handled stops it bubbling further.
            if (sender is Button)
            {
                e.Handled = true;
                var button = sender as Button;
                var product = (Product) button.CommandParameter;
                // Opens the editor on this existing product; its save or delete goes through the
                // shared repository.
                var viewProduct = new NewProductWindow(product);
                viewProduct.Owner = Window.GetWindow(button);
                viewProduct.ShowDialog();
            }
        }

        private void HandleOnCodeSampleClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                e.Handled = true;
                var button = sender as Button;
                var product = (Product) button.CommandParameter;
                var viewSample = new CodeSampleWindow(product);
                viewSample.Owner = Window.GetWindow(button);
                viewSample.ShowDialog();
            }
        }

        private void HandleOnCopySecret(object sender, RoutedEventArgs e)
        {
            // The copy is allowed only when the license validator reports one of these two
            // editions; each condition creates its own validator.
            if (!LicenseSupport.CreateLicenseValidator().IsEdition(Constants.HasPrivateKeyAccess) &&
                !LicenseSupport.CreateLicenseValidator().IsEdition("EDITION_PLACEHOLDER"))
            {
                MessageBox.Show("You do not have sufficient privileges to perform this operation.");
                return;
            }
            
            if (sender is Button)
            {
                e.Handled = true;
                var button = sender as Button;
                var product = (Product) button.CommandParameter;

                // Copies the stored private key string that matches the product's algorithm flag,
                // i.e. the Base64 ByteHolder content written by NewProductWindow. A product whose
                // strong-key creation failed has StrongAlgorithm false, so it gets its weak key.
                Clipboard.SetText(product.StrongAlgorithm ? product.StrongPrivateKey : product.WeakPrivateKey);
                MessageBox.Show("Secret code for " + product.Name + " successfully copied to your clipboard.", "Info");
            }
        }
    }
}
