/*
 * A WPF window that generates client licence codes and keeps the key file they are signed with.
 * The constructor creates a fresh private key and a random application secret. File > Open
 * replaces both from a key file, and File > Save writes them back with the product line and the
 * tab-separated licence-name and version lists. Generating a licence validates the form, rebuilds
 * the product information from the boxes and passes key, secret, product and serial to the
 * generator. Text edits and new combo items set a changed flag, which Open and window closing
 * check before they discard data.
 */
namespace LicenseManager
{
    using Jalvalix.Licensing.Generator;
    using Jalvalix.Licensing.Shared;
    using Jalvalix.Licensing.Validation;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Base64 text of the private key, either taken from the holder in the constructor or read
        /// unchanged from the third line of a key file. It is wrapped in a new ByteHolder for each
        /// licence generated.
        /// </summary>
        private string _privateKey;
        /// <summary>
        /// Replaced by the decoded second line when a key file is opened, and passed to every
        /// CreateLicense call and written back by Save.
        /// </summary>
        private byte[] _applicationSecret;
        /// <summary>
        /// Set by text edits and by adding a combo item, cleared after a completed save or open,
        /// and checked before Open or closing discards the data.
        /// </summary>
        private bool _dataChanged;
        /// <summary>
        /// The last licence built by PopulateLicence. Save licence writes its ToString text, so it
        /// is regenerated just before that write.
        /// </summary>
        private LicenseContainer _currentLicense;
        private bool _closing;
        /// <summary>
        /// The item last deselected in the version box, restored by LicenceMaxVer_Validate when
        /// non-empty text is not a valid version.
        /// </summary>
        private ComboBoxItem _removedMaxVersion;
        /// <summary>
        /// The item last deselected in the licence name box, restored by LicenceName_Validate when
        /// blank text matches no item. It is reset when a key file reloads the list.
        /// </summary>
        private ComboBoxItem _removedLicenceName;
        /// <summary>
        /// Replaced by a new object on every generate or save, so nothing set on an earlier
        /// instance carries over.
        /// </summary>
        private LicensedProductInformation _productInformation;

        public MainWindow()
        {
            this.InitializeComponent();

            byte[] privateKey = KeyBlobs.CreateKeyBlob(false);

            // The application secret is a new random Guid's 16 bytes. It is written to the key file
            // as Base64 on the second line.
            _applicationSecret = Guid.NewGuid().ToByteArray();

            //generate the public and private keys
            ByteHolder privateKeyHolder = new ByteHolder(privateKey, _applicationSecret, false);
            // The key and the application secret are created fresh on every start, so licences
            // generated before a key file is opened or saved use values that exist only in memory.
            // File > Save writes both so they can be reopened.
            _privateKey = Convert.ToBase64String(privateKeyHolder.Content);

        }

        /// <summary>
        /// Returns null until SetProductInformation() has run. Within this window it is read only
        /// after that call.
        /// </summary>
        public LicensedProductInformation GetProductInformation()
        {
            return _productInformation;
        }

        private void SetProductInformation(LicensedProductInformation productInformation)
        {
            _productInformation = productInformation;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            _closing = true;

            // Checks the licence installed for this tool itself. When one is found, the licensee
            // is appended to the title, giving "<title> - <licensee>".
            LicenseValidationResult result = LicenseSupport.CreateLicenseValidator().CheckLicense();
            if (result.License != null)
            {
                Title = Title + " - " + result.License.LicensedTo;
            }
        }

        /// <summary>
        /// Generate a license based on user options and create 
        /// a human readable format.
        /// </summary>
        private void GenerateLicenceButton_Click(object sender, RoutedEventArgs e)
        {
            PopulateLicence();
        }

        /// <summary>
        /// Clears the output fields, validates the inputs, then generates the licence and shows its
        /// fields. Returns true only when a licence was created and shown, and
        /// SaveLicenceButton_Click relies on that before it writes _currentLicense.
        /// </summary>
        private bool PopulateLicence()
        {
            LicenseCodeText.Text = string.Empty;
            ProductText.Text = string.Empty;
            LicensedToText.Text = string.Empty;
            SerialText.Text = string.Empty;
            ValidUntilText.Text = string.Empty;

            //what license is installed on this computer, if any?
            LicenseValidationResult existingResult = null;
            existingResult = LicenseSupport.CreateLicenseValidator().CheckLicense();
            // A missing licence for this tool only produces a warning, and generation still goes
            // ahead.
            if (existingResult.State == LicenseState.NoLicenseFound)
            {
                //no license...
                MessageBox.Show("Please install the license for this product, as it is needed to generate " +
                    "valid client licences");
            }

            //validate the inputs
            bool isValid = true;
            // Each failed check appends one line, so all problems are reported together in one
            // message box.
            string errors = string.Empty;
            if (!LicensedVersionNumber.CanParse(VersionBox.Text))
            {
                isValid = false;
                errors += "Invalid Licensed Version Number\n";
            }
            if (string.IsNullOrWhiteSpace(LicenseNameBox.Text))
            {
                isValid = false;
                errors += "Invalid Licence Name\n";
            }

            LicensedUser licensedTo = null;
            // A licensed user is built only when either name box has text: the given name box gives
            // the name and the surname box the e-mail address. Any exception from Create is
            // reported as an invalid user.
            if (!string.IsNullOrWhiteSpace(UserGivenNameBox.Text) || !string.IsNullOrWhiteSpace(UserSurnameBox.Text))
            {
                try
                {
                    string email = string.IsNullOrWhiteSpace(UserSurnameBox.Text) ? null : UserSurnameBox.Text.Trim();
                    string name = string.IsNullOrWhiteSpace(UserGivenNameBox.Text) ? null : UserGivenNameBox.Text.Trim();
                    licensedTo = LicensedUser.Create(name, email, null);
                }
                catch
                {
                    isValid = false;
                    errors += "Invalid Licensed User. An e-mail address must be defined, and the name cannot be blank";
                }
            }

            if (isValid)
            {
                //put data entered into a LicenceProductInformation object to use 
                //to create the license
                SetProductInformation();

                // Any exception from the generator is caught below and reported as a failed
                // creation. This includes a serial box whose text the Guid constructor cannot
                // parse.
                try
                {
                    // The live tab licenses by serial only and hides the expiry and licensee
                    // panels. The test tab also passes the licensee built above, which may be
                    // null, and the picked expiry date, which is null when none is chosen.
                    if (LiveTab.IsSelected)
                    {
                        _currentLicense = LicenseGenerator.CreateLicense(null,
                            new ByteHolder(_privateKey), _applicationSecret,
                            GetProductInformation(), new Guid(GuidBox.Text));
                        ValidUntilPanel.Visibility = Visibility.Hidden;
                        LicenseePanel.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        _currentLicense = LicenseGenerator.CreateLicense(null,
                            new ByteHolder(_privateKey), _applicationSecret,
                            GetProductInformation(), new Guid(TestSerialBox.Text), licensedTo, ExpiryDatePicker.SelectedDate);
                        ValidUntilPanel.Visibility = Visibility.Visible;
                        LicenseePanel.Visibility = Visibility.Visible;
                    }
                     

                    LicenseCodeText.Text = _currentLicense.LicenseCode;
                    if (_currentLicense.LicensedTo != null)
                    {
                        LicensedToText.Text = _currentLicense.LicensedTo.ToString();
                    }
                    else
                    {
                        LicensedToText.Text = string.Empty;
                    }
                    ProductText.Text = _currentLicense.Product.ToString();
                    // Serial Guid text is shown upper-case, so "a1b2…" becomes "A1B2…".
                    SerialText.Text = _currentLicense.Serial.ToString().ToUpperInvariant();
                    if (_currentLicense.ValidUntil != null)
                    {
                        // Formatted as day, abbreviated month name and four-digit year, separated
                        // by hyphens.
                        ValidUntilText.Text = _currentLicense.ValidUntil.Value.ToString("dd-MMM-yyyy");
                    }
                    else
                    {
                        ValidUntilText.Text = string.Empty;
                    }

                    
                }
                catch (Exception)
                {
                    MessageBox.Show("Failed to create license!");
                    isValid = false;
                }
            }
            else
            {
                MessageBox.Show(errors);
            }
            return isValid;
        }

        private static void DisplayProductInformation(LicenseInformation license, string field)
        {
            MessageBox.Show("Failed to validate  '" + license.Product.LicenseName + "' product for " + field);
        }

        /// <summary>
        /// Parse is called without a check here, so the version box must already pass CanParse.
        /// PopulateLicence ensures that by calling this only when valid, and SaveMenuButton_Click
        /// checks it first.
        /// </summary>
        private void SetProductInformation()
        {
            ClearProductInformation();

            GetProductInformation().ProductName = ProductNameBox.Text;
            GetProductInformation().LicenseName = LicenseNameBox.Text;
            GetProductInformation().MaxVersion = LicensedVersionNumber.Parse(VersionBox.Text);
            GetProductInformation().UseStrongAlgorithm = false;

        }

        private void ClearProductInformation()
        {
            SetProductInformation(new LicensedProductInformation());
        }

        /// <summary>
        /// Shared by both new-serial buttons. The generate-Guid button fills the live serial box,
        /// and any other sender fills the test serial box.
        /// </summary>
        private void NewSerialButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender == GenerateGuidButton)
            {
                GuidBox.Text = Guid.NewGuid().ToString();
            }
            else
            {
                TestSerialBox.Text = Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Output license information to a text file.
        /// </summary>
        private void SaveLicenceButton_Click(object sender, RoutedEventArgs e)
        {
            // Regenerates the licence from the current form so the saved text matches what is
            // shown. Nothing is saved if validation or generation fails.
            bool success = PopulateLicence();
            if (success)
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.OverwritePrompt = true;
                dlg.Filter = LicenseSupport.ValidationKeyName;
                if (dlg.ShowDialog() == true)
                {
                    // The file holds the licence's ToString text only.
                    Stream stream = dlg.OpenFile();
                    TextWriter writer = new StreamWriter(stream);
                    writer.Write(_currentLicense.ToString());
                    writer.Flush();
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Key file layout, one item per line: product information text, Base64 application secret,
        /// private key text, then the licence names and the versions, each list tab-separated with
        /// a trailing tab. OpenMenuButton_Click reads the lines back in this order.
        /// </summary>
        private void SaveMenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (!LicensedVersionNumber.CanParse(VersionBox.Text))
            {
                MessageBox.Show("Invalid Licensed Version Number\n");
                return;
            }
            // Rebuilding the product information here also needs a parsable version, which the
            // check above ensures.
            SetProductInformation();

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = LicenseSupport.PublicKeyName;
            dlg.OverwritePrompt = true;

            if (dlg.ShowDialog() == true)
            {
                Stream stream = dlg.OpenFile();
                TextWriter writer = new StreamWriter(stream);
                writer.WriteLine(GetProductInformation().ToString());
                writer.WriteLine(Convert.ToBase64String(_applicationSecret));
                writer.WriteLine(_privateKey);
                // Items are sorted by content and blank entries are skipped, such as the
                // placeholder Open inserts. For example, names "Pro" and "Basic" are written as
                // "Basic\tPro\t".
                foreach (ComboBoxItem item in LicenseNameBox.Items.Cast<ComboBoxItem>().OrderBy(e1 => e1.Content))
                {
                    if (!string.IsNullOrWhiteSpace(item.Content.ToString()))
                    {
                        writer.Write(item.Content.ToString() + "\t");
                    }
                }
                writer.WriteLine();
                foreach (ComboBoxItem item in VersionBox.Items.Cast<ComboBoxItem>().OrderBy(e1 => e1.Content))
                {
                    if (!string.IsNullOrWhiteSpace(item.Content.ToString()))
                    {
                        writer.Write(item.Content.ToString() + "\t");
                    }
                }
                writer.WriteLine();
                writer.Flush();
                writer.Close();

                // Only a completed save clears the flag. Cancelling the dialog leaves it set.
                _dataChanged = false;
            }
        }

        /// <summary>
        /// Opens the release notes text file on a network share through the shell.
        /// </summary>
        private void ViewReleaseNotesMenuButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(@"file:////\\fileserver.example\shares\Software%20Development\Projects\Licensing.2.0\NewLicenceRelease\RELEASE NOTES.txt");
        }

        private void LicenseTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            _dataChanged = true;
        }

        /// <summary>
        /// OK lets the window close and drops the unsaved changes, while Cancel keeps it open.
        /// </summary>
        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if (_dataChanged)
            {
                var result = MessageBox.Show("Data was changed, and you will lose your changes if you continue",
                    "Data changed", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        private void OpenMenuButton_Click(object sender, RoutedEventArgs e)
        {
            // The prompt appears only when there are unsaved changes, and Cancel leaves everything
            // as it is.
            if (_dataChanged && MessageBox.Show("Data was changed, and you will lose your changes if you continue",
                    "Data changed", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
            {
                return;
            }
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = LicenseSupport.PublicKeyName;

            if (dlg.ShowDialog() == true)
            {
                Stream stream = dlg.OpenFile();
                TextReader reader = new StreamReader(stream);

                // A product line or application secret line that is missing or cannot be read is
                // reported, and nothing is loaded. A file shorter than five lines otherwise leaves
                // the remaining reads null. The name and version lists check for that.
                LicensedProductInformation info;
                try
                {
                    info = LicensedProductInformation.Parse(reader.ReadLine());
                    _applicationSecret = Convert.FromBase64String(reader.ReadLine());
                }
                catch (Exception)
                {
                    reader.Close();
                    MessageBox.Show("The key file cannot be read.");
                    return;
                }
                // Stored as read. Unlike the first two lines, it is not parsed here.
                _privateKey = reader.ReadLine();
                string friendlyNames = reader.ReadLine();
                LicenseNameBox.Items.Clear();
                // A blank first item is inserted so that no real name shows as chosen.
                // LicenceName_OnSelectionChanged removes it once the selection changes.
                LicenseNameBox.Items.Add(new ComboBoxItem() { Content = string.Empty });
                if (friendlyNames != null)
                {
                    foreach (string item in friendlyNames.Split(new[] { "\t" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        LicenseNameBox.Items.Add(new ComboBoxItem() { Content = item });
                    }
                }
                // The old items are gone, so the remembered name could no longer be restored.
                _removedLicenceName = null;
                friendlyNames = reader.ReadLine();
                VersionBox.Items.Clear();
                if (friendlyNames != null)
                {
                    foreach (string item in friendlyNames.Split(new[] { "\t" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        VersionBox.Items.Add(new ComboBoxItem() { Content = item });
                    }
                }
                // Selects the last version read, or clears the selection with index -1 when there
                // are none. Because Save sorts the list as strings, "10.0" and "2.0" are stored in
                // that order, and "2.0" ends up selected.
                VersionBox.SelectedIndex = VersionBox.Items.Count - 1;

                reader.Close();

                // Only the product name from the parsed product line goes into the form. The other
                // product fields are rebuilt from the boxes on the next generate or save.
                ProductNameBox.Text = info.ProductName;
                _dataChanged = false;
            }
        }

        /// <summary>
        /// Adds typed, non-blank names that are not yet listed. Blank text that matches no item
        /// falls back to the item deselected last.
        /// </summary>
        private void LicenceName_Validate(object sender, RoutedEventArgs e)
        {
            bool isTextEmpty = string.IsNullOrWhiteSpace(LicenseNameBox.Text);
            bool alreadyExists = LicenseNameBox.Items.Cast<ComboBoxItem>().Any(item => item.Content.ToString() == LicenseNameBox.Text);

            if (!isTextEmpty && !alreadyExists)
            {
                AddValueToComboBox(LicenseNameBox);
            }
            else if (!alreadyExists)
            {
                LicenseNameBox.SelectedItem = _removedLicenceName;
            }
        }

        /// <summary>
        /// Enter adds the typed name at once. AddValueToComboBox skips it if it is already present.
        /// </summary>
        private void LicenceName_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AddValueToComboBox(LicenseNameBox);
            }
        }

        /// <summary>
        /// Appends comboBox.Text as a new, selected item unless an item with identical content
        /// exists, and marks the data as changed. The comparison is exact and case-sensitive.
        /// </summary>
        private void AddValueToComboBox(ComboBox comboBox)
        {
            if (!comboBox.Items.Cast<ComboBoxItem>().Any(item => item.Content.ToString() == comboBox.Text))
            {
                _dataChanged = true;
                ComboBoxItem newItem = new ComboBoxItem();
                newItem.Content = comboBox.Text;
                comboBox.Items.Add(newItem);
                comboBox.SelectedItem = newItem;
            }
        }

        /// <summary>
        /// Drops the blank placeholder whenever it is present, and records the deselected item for
        /// LicenceName_Validate to restore.
        /// </summary>
        private void LicenceName_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = LicenseNameBox.Items.Cast<ComboBoxItem>();
            var itemToRemove = list.FirstOrDefault(item => (string)item.Content == string.Empty);
            if (itemToRemove != null)
            {
                LicenseNameBox.Items.Remove(itemToRemove);
            }
            if (e.RemovedItems.Count > 0)
            {
                _removedLicenceName = (ComboBoxItem)e.RemovedItems[0];
            }
        }

        /// <summary>
        /// The duplicate test uses the raw text, and AddValueToComboBox tests again after the text
        /// is rewritten to the parsed version's own form, so two spellings that parse alike still
        /// yield one entry.
        /// </summary>
        private void LicenceMaxVer_Validate(object sender, RoutedEventArgs e)
        {
            bool validEntry = LicensedVersionNumber.CanParse(VersionBox.Text);
            bool isTextEmpty = string.IsNullOrEmpty(VersionBox.Text);
            bool alreadyExists = VersionBox.Items.Cast<ComboBoxItem>().Any(item => item.Content.ToString() == VersionBox.Text);

            // Valid, non-empty, new text is normalised and added. Non-empty text that does not
            // parse reverts to the previously deselected version.
            if (validEntry && !isTextEmpty && !alreadyExists)
            {
                VersionBox.Text = LicensedVersionNumber.Parse(VersionBox.Text).ToString();

                AddValueToComboBox(VersionBox);
            }
            else if (!isTextEmpty && !alreadyExists)
            {
                VersionBox.SelectedItem = _removedMaxVersion;
            }
        }

        /// <summary>
        /// Enter adds the typed version only when it parses, after rewriting it to the parsed form.
        /// </summary>
        private void LicenceMaxVer_OnKeyUp(object sender, KeyEventArgs e)
        {
            bool validEntry = LicensedVersionNumber.CanParse(VersionBox.Text);

            if (validEntry && e.Key == Key.Return)
            {
                VersionBox.Text = LicensedVersionNumber.Parse(VersionBox.Text).ToString();

                AddValueToComboBox(VersionBox);

            }
        }

        /// <summary>
        /// Remembers the deselected version so that invalid text can fall back to it.
        /// </summary>
        private void LicenceMaxVer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                _removedMaxVersion = (ComboBoxItem)e.RemovedItems[0];
            }
        }

        /// <summary>
        /// Shows the licence popup modally. Afterwards, unless the installed licence is the "DEV"
        /// edition, the changed flag is cleared so that Close skips the unsaved-data prompt.
        /// </summary>
        private void LicenseMenuButton_Click(object sender, RoutedEventArgs e)
        {
            LicensePopup popup = new LicensePopup();
            popup.Owner = Window.GetWindow(this);
            popup.ShowDialog();
            if (!LicenseSupport.CreateLicenseValidator().IsEdition("DEV"))
            {
                _dataChanged = false;
                Close();
            }
        }

    }
}
