/*
 * Edits one licensing product, either a new one or one passed in from the product list, and writes
 * it to the shared licensing repository. Both constructors bind two observable lists to the
 * edition and version list boxes. The Add buttons push each new item into the product and into
 * those lists. On save, the window copies the name and algorithm flag back to the product. It then
 * creates an application secret and key pairs only where none are stored, wraps each private key
 * with that secret, and adds the product to the repository only if the repository is not yet
 * tracking it. The Cancel button marks the product Deleted after confirmation instead of just
 * closing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using Jalvalix.Licensing.Domain;
using Jalvalix.Licensing.Generator;
using Jalvalix.Licensing.Shared;
using Jalvalix.Licensing.Validation;

namespace LicenseManager
{
    /// <summary>
    /// Interaction logic for NewProductWindow.xaml
    /// </summary>
    public partial class NewProductWindow : Window
    {
        /// <summary>
        /// Bound as the list boxes' ItemsSource in the constructor, so adding to these collections
        /// updates the display; the Add handlers keep them in step with the product's own edition
        /// and version collections.
        /// </summary>
        public ObservableCollection<LicensableVersion> Versions;
        public ObservableCollection<LicensableEdition> Editions;
        internal Product EditedProduct;

        /// <summary>
        /// Opens the window on a new product, which is added to the repository when saved.
        /// </summary>
        public NewProductWindow()
        {
            InitializeComponent();
            Editions = new ObservableCollection<LicensableEdition>();
            Versions = new ObservableCollection<LicensableVersion>();
            EditionsListBox.ItemsSource = Editions;
            VersionsListBox.ItemsSource = Versions;
            // Placeholder for the new-product case; the product-taking constructor runs this
            // constructor first and then replaces this object.
            EditedProduct = new Product { CreationDate = DateTime.Now, ModifiedDate = DateTime.Now };
        }

        /// <summary>
        /// Chaining to this() means the list bindings already exist here. Existing editions and
        /// versions are then copied into the bound lists; a null collection on the product just
        /// leaves its list empty.
        /// </summary>
        public NewProductWindow(Product product)
            : this()
        {
            EditedProduct = product;
            if (EditedProduct.LicensableEditions != null) EditedProduct.LicensableEditions.ToList().ForEach(Editions.Add);
            if (EditedProduct.LicensableVersions != null) EditedProduct.LicensableVersions.ToList().ForEach(Versions.Add);
            LoadData();
        }

        /// <summary>
        /// Called only from the edit constructor, so a new product starts with a blank name and an
        /// unchecked box.
        /// </summary>
        private void LoadData()
        {
            NameTextBox.Text = EditedProduct.Name;
            StrongKeyCheckBox.IsChecked = EditedProduct.StrongAlgorithm;
        }

        /// <summary>
        /// Clearing the text box after the add matters: BtnUpdate_Click treats any text left in
        /// this box as a pending, unsaved item.
        /// </summary>
        private void BtnAddEdition_Click(object sender, RoutedEventArgs e)
        {
            var newItem = new LicensableEdition();
            newItem.CreationDate = DateTime.Now;
            newItem.ModifiedDate = DateTime.Now;
            newItem.Name = EditionNameTextBox.Text;
            EditedProduct.AddLicensableEdition(newItem);
            Editions.Add(newItem);
            EditionNameTextBox.Text = string.Empty;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Shared handler for the window's text boxes; the cleaning rules live in
            // LicenseSupport.
            LicenseSupport.CleanTextInput(sender, e);
        }

        private void BtnAddVersion_Click(object sender, RoutedEventArgs e)
        {
            // Only the major and minor parts of the parsed version are stored. Text that cannot be
            // parsed leaves the product, the list and the box unchanged.
            if (LicensedVersionNumber.CanParse(VersionTextBox.Text))
            {
                var version = LicensedVersionNumber.Parse(VersionTextBox.Text);
                var newItem = new LicensableVersion();
                newItem.CreationDate = DateTime.Now;
                newItem.ModifiedDate = DateTime.Now;
                newItem.Major = version.MajorVersion;
                newItem.Minor = version.MinorVersion;
                EditedProduct.AddLicensableVersion(newItem);
                Versions.Add(newItem);
                VersionTextBox.Text = string.Empty;
            }
            else
            {
                MessageBox.Show("The version you entered is not a valid. Should be of type: '1.0'", "Renbevo",
                                MessageBoxButton.OK);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Confirming marks the product Deleted and saves at once through the repository;
            // choosing Cancel leaves the window open.
            MessageBoxResult result = MessageBox.Show("Are you sure you want to delete " + EditedProduct.Name + "?",
                                                      "Delete Confirmation", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                EditedProduct.Deleted = true;
                LicenseSupport.GetLicensingRepository().SaveChanges();
                Close();
            }
        }

        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Items typed into the edition or version boxes exist only after their Add button is
            // pressed. Answering No aborts the save, and Yes saves without them.
            if (!string.IsNullOrEmpty(EditionNameTextBox.Text) || !string.IsNullOrEmpty(VersionTextBox.Text))
            {
                var result = MessageBox.Show("Any unsaved items in item field will be deleted?", "Unsaved Items",
                                             MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No)
                {
                    return;
                }
            }
            EditedProduct.Name = NameTextBox.Text;
            EditedProduct.ModifiedDate = DateTime.Now;
            // IsChecked is nullable; an indeterminate (null) state counts as not strong.
            EditedProduct.StrongAlgorithm = StrongKeyCheckBox.IsChecked != null && StrongKeyCheckBox.IsChecked.Value;

            byte[] applicationSecret;
            // The secret is made once from a new GUID's 16 bytes and stored as Base64; later saves
            // decode the stored value, so keys wrapped on different saves use the same secret.
            if (string.IsNullOrWhiteSpace(EditedProduct.ApplicationSecret))
            {
                applicationSecret = Guid.NewGuid().ToByteArray();
                EditedProduct.ApplicationSecret = Convert.ToBase64String(applicationSecret);
            }
            else
            {
                applicationSecret = Convert.FromBase64String(EditedProduct.ApplicationSecret);
            }


            // Keys are generated only when none are stored, so toggling the checkbox later never
            // replaces existing keys. The public key is derived from the new private blob and
            // stored as is; only the private key goes through ByteHolder with the secret.
            if (string.IsNullOrWhiteSpace(EditedProduct.StrongPrivateKey))
            {
                try
                {
                    byte[] privateKey = KeyBlobs.CreateKeyBlob(true);
                    byte[] publicKey = KeyBlobs.ConvertKeyBlob(privateKey, true);
                    var strongKeyHolder = new ByteHolder(privateKey, applicationSecret, true);
                    
                    EditedProduct.StrongPrivateKey = Convert.ToBase64String(strongKeyHolder.Content);
                    EditedProduct.StrongPublicKey = Convert.ToBase64String(publicKey);
                }
                catch (PlatformNotSupportedException)
                {
                    // The save continues with only the weak pair, which the product then uses.
                    // The strong keys stay blank and are tried again on the next save.
                    StrongKeyCheckBox.IsChecked = false;
                    EditedProduct.StrongAlgorithm = false;
                    MessageBox.Show("Strong Algorithms can't be used on your current operating system.");
                }
            }
            // Unlike the strong pair, the weak pair does not depend on StrongAlgorithm, so every
            // saved product gets one.
            if (string.IsNullOrWhiteSpace(EditedProduct.WeakPrivateKey))
            {
                byte[] privateKey = KeyBlobs.CreateKeyBlob(false);
                byte[] publicKey = KeyBlobs.ConvertKeyBlob(privateKey, false);
                var weakKeyHolder = new ByteHolder(privateKey, applicationSecret, false);

                EditedProduct.WeakPrivateKey = Convert.ToBase64String(weakKeyHolder.Content);
                EditedProduct.WeakPublicKey = Convert.ToBase64String(publicKey);
            }

            // The tracking check keeps an edited product from being added a second time; one
            // SaveChanges then commits the product along with any editions and versions added to
            // it.
            if (!LicenseSupport.GetLicensingRepository().IsTracking(EditedProduct)) LicenseSupport.GetLicensingRepository().Add(EditedProduct);
            LicenseSupport.GetLicensingRepository().SaveChanges();

            Close();
        }
    }
}
