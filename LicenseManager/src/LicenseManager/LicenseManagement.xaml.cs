/*
 * Hosts a product selector, a create panel and a listing panel, and keeps the three in step.
 * LoadProducts fills the selector with non-deleted products and selects the first, and that
 * selection pushes the product into both panels and rebinds them. A license created in the create
 * panel is appended to the listing, and a license double-clicked in the listing is loaded into the
 * create panel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvalix.Licensing.Domain;
using Jalvalix.Licensing.Generator;
using Jalvalix.Licensing.Shared;
using Jalvalix.Licensing.Validation;

namespace LicenseManager
{
    /// <summary>
    /// Interaction logic for LicenseManagement.xaml
    /// </summary>
    public partial class LicenseManagement : UserControl
    {
        protected static object syncLock = new object();

        public LicenseManagement()
        {
            InitializeComponent();
            // Both panel handlers are attached once, for the lifetime of this control.
            listingPanel.AddLicenseChanged(listingPanel_LicenseChanged);
            createPanel.AddLicenseChangedHandler(createPanel_LicenseChanged);
        }

        public void Reset()
        {
        }

        public void LoadProducts()
        {
            LicenseSupport.SetLicensingRepository(null);
            var products = LicenseSupport.GetLicensingRepository().Find<Product>(a => a.Deleted == false);
            this.productComboBox.ItemsSource = products.ToArray();
            if (this.productComboBox.Items.Count > 0)
            {
                // Setting SelectedIndex raises productComboBox_SelectionChanged, so the first
                // product is bound without a separate call; with no products nothing is selected
                // and the panels keep their earlier product.
                this.productComboBox.SelectedIndex = 0;
            }
        }

        private void productComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, and marking it handled stops it bubbling to
            // parent elements.
            e.Handled = true;
            UpdateCurrentProduct();
        }

        private void UpdateCurrentProduct()
        {
            // SelectedItem can be null if the selection is cleared, in which case both panels get
            // null and BindListing binds nothing.
            Product product = (Product)productComboBox.SelectedItem;
            createPanel.SetProduct(product);
            createPanel.SetIssuedLicense(null);
            listingPanel.SetProduct(product);
            // Both panels receive the product before PopulateSelectors and BindListing read it.
            createPanel.PopulateSelectors();
            listingPanel.BindListing();
        }

        private void createPanel_LicenseChanged(object sender, EventArgs e) { listingPanel.LoadIssuedLicenses(); }

        private void listingPanel_LicenseChanged(object sender, LicenseIssuedEventArgs e)
        {
            createPanel.LoadIssuedLicense(e.License);
        }

        internal void ApplyLicenseState(LicenseState state)
        {
            createPanel.SetCreateButtonState(state);
            listingPanel.UpdateLicenseState(state);
        }
    }
}
