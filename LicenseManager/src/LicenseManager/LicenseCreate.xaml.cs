/*
 * Edits and issues one licence for a product. The host sets the product and calls
 * PopulateSelectors, which starts a blank IssuedLicense if there is none. It then fills the
 * edition and version lists and copies the licence's fields into the form. Issuing checks the
 * selections, writes the form back into the IssuedLicense and signs it with LicenseGenerator. It
 * then saves through the repository, resets the form to a fresh licence and raises the change
 * notification. The expiry text box and calendar feed each other, and _isUpdate stops the text box
 * from being re-parsed while code writes to it.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Jalvalix.Licensing.Domain;
using Jalvalix.Licensing.Generator;
using Jalvalix.Licensing.Shared;
using Jalvalix.Licensing.Validation;

namespace LicenseManager
{
    /// <summary>
    /// Interaction logic for LicenseCreate.xaml
    /// </summary>
    public partial class LicenseCreate : UserControl
    {
        /// <summary>
        /// This is true only inside UpdateExpirationTextBox, so ParseTextBoxForDate ignores text
        /// that the code itself writes.
        /// </summary>
        private bool _isUpdate;
        /// <summary>
        /// This is a multicast delegate. It is null while there are no subscribers.
        /// </summary>
        private LicenseChangedHandler _licenseChanged;
        private Product _product;
        private IssuedLicense _issuedLicense;

        public LicenseCreate()
        {
            InitializeComponent();
        }

        public Product GetProduct()
        {
            return this._product;
        }

        public void SetProduct(Product product)
        {
            this._product = product;
        }

        public IssuedLicense GetIssuedLicense()
        {
            return _issuedLicense;
        }

        public void SetIssuedLicense(IssuedLicense issuedLicense)
        {
            this._issuedLicense = issuedLicense;
        }

        public void PopulateSelectors()
        {
            // This ensures UpdateUserDetails below has a licence to read.
            if (GetIssuedLicense() == null)
            {
                StartNewLicense();
            }
            // Fresh collections on each call replace any items loaded for a previous product.
            var editions = new ObservableCollection<LicensableEdition>();
            var versions = new ObservableCollection<LicensableVersion>();

            EditionComboBox.ItemsSource = editions;
            VersionComboBox.ItemsSource = versions;

            // Without a product, both drop-downs stay empty.
            if (GetProduct() != null)
            {
                if (GetProduct().LicensableEditions != null)
                {
                    foreach (var licensableEdition in GetProduct().LicensableEditions)
                    {
                        editions.Add(licensableEdition);
                    }
                }
                if (GetProduct().LicensableVersions != null)
                {
                    foreach (var licensableVersion in GetProduct().LicensableVersions)
                    {
                        versions.Add(licensableVersion);
                    }
                }
            }

            // This runs after ItemsSource is set, so the licence's edition and version can be
            // found among the loaded items.
            UpdateUserDetails();
        }

        

        /// <summary>
        /// This requires a non-null issued licence. Null text fields become empty strings.
        /// </summary>
        private void UpdateUserDetails()
        {
            this.EmailTextBox.Text = this.GetIssuedLicense().Email ?? string.Empty;
            this.CompanyTextBox.Text = this.GetIssuedLicense().Company ?? string.Empty;
            this.NameTextBox.Text = this.GetIssuedLicense().Name ?? string.Empty;

            this.ExpiryCalendar.SelectedDate = this.GetIssuedLicense().ValidUntil;
            // The box is checked exactly when the licence has an expiry date. Setting it raises
            // Checked or Unchecked, which enables or disables the date inputs.
            this.ExpiryCheckBox.IsChecked = (this.GetIssuedLicense().ValidUntil != null);

            // A selection takes effect only if the object is among the items loaded by
            // PopulateSelectors.
            this.EditionComboBox.SelectedItem = this.GetIssuedLicense().LicensedEdition;
            this.VersionComboBox.SelectedItem = this.GetIssuedLicense().LicensedVersion;
            
        }

        private void btnIssueLicense_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The manager's own licence is checked first. If this throws, the catch below
                // shows the message and nothing is issued.
                var validator = LicenseSupport.CreateLicenseValidator();
                validator.CheckLicense();

                // The messages accumulate, each with a leading newline. With both selections
                // missing, the dialog shows two lines.
                string messageToShow = String.Empty;
                if (!(VersionComboBox.SelectedItem is LicensableVersion))
                {
                    messageToShow = "\nPlease Select a supported version in the Version Drop Down Box";
                }
                if (!(EditionComboBox.SelectedItem is LicensableEdition))
                {
                    messageToShow += "\nPlease Select a Product edition in the Edition Drop Down Box";
                }

                if (!(EditionComboBox.SelectedItem is LicensableEdition) || !(VersionComboBox.SelectedItem is LicensableVersion))
                {
                    MessageBox.Show(messageToShow, "Error");
                    return;
                }

                ((LicensableEdition) EditionComboBox.SelectedItem).AddIssuedLicense(GetIssuedLicense());
                ((LicensableVersion) VersionComboBox.SelectedItem).AddIssuedLicense(GetIssuedLicense());
                            
                // user stays null when all three fields are blank, so the licence carries no
                // licensee. Company is tested with IsNullOrEmpty, so a company of only spaces
                // still counts as given.
                LicensedUser user = null;
                if (!string.IsNullOrWhiteSpace(this.NameTextBox.Text) || !string.IsNullOrWhiteSpace(this.EmailTextBox.Text) || !string.IsNullOrEmpty(this.CompanyTextBox.Text))
                {
                    // The created user's values are copied back into the stored licence.
                    user = LicensedUser.Create(this.NameTextBox.Text, this.EmailTextBox.Text, this.CompanyTextBox.Text);

                    this.GetIssuedLicense().Email = user.Email;
                    this.GetIssuedLicense().Name = user.Name;
                    this.GetIssuedLicense().Company = user.Company;
                }
                
                // IsChecked is a nullable bool. Only true copies the calendar date, which may
                // itself be null. Otherwise the licence does not expire.
                if (this.ExpiryCheckBox.IsChecked != null && this.ExpiryCheckBox.IsChecked.Value)
                {
                    this.GetIssuedLicense().ValidUntil = this.ExpiryCalendar.SelectedDate;
                }
                else
                {
                    this.GetIssuedLicense().ValidUntil = null;
                }

                // A reloaded licence keeps its serial. A new one gets a GUID, which the Guid
                // constructor below requires, because non-GUID text would throw.
                if (String.IsNullOrWhiteSpace(this.GetIssuedLicense().Serial))
                {
                    this.GetIssuedLicense().Serial = Guid.NewGuid().ToString();
                }

                // The strong private key is used only when the product uses the strong algorithm
                // and the manager's own licence is one of the two named editions. Otherwise the
                // weak key is used.
                bool useStrongCheck = false;
                if (this.GetProduct().StrongAlgorithm)
                {
                    LicenseValidator editionValidator = LicenseSupport.CreateLicenseValidator();
                    useStrongCheck = editionValidator.IsEdition("PRO X","PRO DLL");
                }

                ByteHolder privateKey =
                    new ByteHolder(useStrongCheck
                                               ? this.GetProduct().StrongPrivateKey
                                               : this.GetProduct().WeakPrivateKey);

                LicensedProductInformation productInformation = new LicensedProductInformation();
                productInformation.LicenseName = ((LicensableEdition)this.EditionComboBox.SelectedItem).Name;
                // The selected version's string becomes the highest version the licence allows.
                productInformation.MaxVersion = LicensedVersionNumber.Parse(((LicensableVersion)this.VersionComboBox.SelectedItem).VersionString);
                productInformation.ProductName = this.GetProduct().Name;
                productInformation.UseStrongAlgorithm = this.GetProduct().StrongAlgorithm;
                // The generator signs with the chosen private key and the product's decoded
                // application secret. It embeds the product information, the serial, the optional
                // user and the optional expiry.
                LicenseContainer container =
                              LicenseGenerator.CreateLicense(null,
                                                             privateKey,
                                                             Convert.FromBase64String(
                                                                          this.GetProduct().ApplicationSecret),
                                                             productInformation,
                                                             new Guid(this.GetIssuedLicense().Serial),
                                                             licensedto: user,
                                                             validUntil: this.GetIssuedLicense().ValidUntil);

                // This keeps both the full licence text and the shorter licence code.
                this.GetIssuedLicense().LicenseString = container.ToString();
                this.GetIssuedLicense().LicenseKey = container.LicenseCode;

                this.GetProduct().AddIssuedLicense(this.GetIssuedLicense());

                // A single save persists the product, edition and version links made above.
                LicenseSupport.GetLicensingRepository().SaveChanges();

                // The clipboard text wraps the licence between two lines of ten '=' characters,
                // separated by CRLF.
                if (this.CopyAfterCreateCheckBox.IsChecked.HasValue)
                {
                    if (this.CopyAfterCreateCheckBox.IsChecked.Value)
                    {
                        Clipboard.SetText(string.Empty.PadRight(10,'=') + "\r\n" + container.ToString() + "\r\n" +
                                          string.Empty.PadRight(10, '='));
                    }
                }

                // The form resets to a blank licence before subscribers are told of the change.
                StartNewLicense();
                UpdateUserDetails();



                OnLicenseChanged();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error : " + ex.Message);
            }
        }

        /// <summary>
        /// The serial is left unset, so the next issue generates one.
        /// </summary>
        private void StartNewLicense()
        {
            this.SetIssuedLicense(new IssuedLicense {Deleted = false, 
                                                    CreationDate = DateTime.Now, 
                                                    ModifiedDate = DateTime.Now});
        }

        private void chkDoesExpire_Checked(object sender, RoutedEventArgs e)
        {
            SetValidDate(true);
        }

        private void chkDoesExpire_Unchecked(object sender, RoutedEventArgs e)
        {
            SetValidDate(false);
        }

        private void dtpExpirationDate_SelectedDatesChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateExpirationTextBox();
        }

        

        
        /// <summary>
        /// The text box is not overwritten while it has focus, so typing is not disturbed.
        /// LostFocus calls this again to reformat. For example, a typed date that parses stays as
        /// typed until focus leaves, then it is rewritten in the current culture's short date form.
        /// </summary>
        private void UpdateExpirationTextBox()
        {
            this._isUpdate = true;

            if (!this.ExpiryDateTextBox.IsFocused)
            {
                if (this.ExpiryCalendar.SelectedDate != null)
                {
                    this.ExpiryCalendar.DisplayDate = this.ExpiryCalendar.SelectedDate.Value;
                    this.ExpiryDateTextBox.Text = this.ExpiryCalendar.SelectedDate.Value.Date.ToShortDateString();
                }
                else
                {
                    this.ExpiryDateTextBox.Text = string.Empty;
                }
            }

            this._isUpdate = false;
        }

        internal void OnFieldTextChanged(object sender, TextChangedEventArgs e)
        {
            LicenseSupport.CleanTextInput(sender, e);
        }

        /// <summary>
        /// The create button is enabled only for a Valid state.
        /// </summary>
        internal void SetCreateButtonState(LicenseState state)
        {
            if (state == LicenseState.Valid)
            {
                CreateButton.IsEnabled = true;
            }
            else
            {
                CreateButton.IsEnabled = false;
            }
        }

        internal void AddLicenseChangedHandler(LicenseChangedHandler handler)
        {
            _licenseChanged += handler;
        }

        internal void RemoveLicenseChangedHandler(LicenseChangedHandler handler)
        {
            _licenseChanged -= handler;
        }

        private void OnLicenseChanged()
        {
            // This null check is needed because removing the last handler leaves the delegate
            // null.
            if (_licenseChanged != null)
            {
                _licenseChanged(this, EventArgs.Empty);
            }
        }

        private void txtExpirationDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseTextBoxForDate();
        }

        /// <summary>
        /// Only availability changes here. The stored date stays, and issuing ignores it while the
        /// box is unchecked.
        /// </summary>
        private void SetValidDate(bool enableDate)
        {
            this.ExpiryDateTextBox.IsEnabled = enableDate;
            this.ExpiryCalendar.IsEnabled = enableDate;
        }

        /// <summary>
        /// The drop-downs are not refilled here, so they must already hold this product's items for
        /// the selections to match.
        /// </summary>
        public void LoadIssuedLicense(IssuedLicense issuedLicense)
        {
            this.SetIssuedLicense(issuedLicense);
            this.UpdateUserDetails();
        }

        private void txtExpirationDate_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateExpirationTextBox();   
        }

        /// <summary>
        /// Unparseable text, including an empty box, leaves the calendar's date unchanged.
        /// </summary>
        private void ParseTextBoxForDate()
        {
            if (!this._isUpdate)
            {
                DateTime date;
                if (DateTime.TryParse(this.ExpiryDateTextBox.Text, out date))
                {
                    this.ExpiryCalendar.SelectedDate = date;
                    this.ExpiryCalendar.DisplayDate = date;
                }
            }
        }

        

    }
}
