/*
 * Shows the current product's issued licenses in a grid and lets the user export, copy or
 * soft-delete the selected one. A CollectionViewSource filter keeps rows flagged Deleted out of
 * the grid. SetProduct must be called before BindListing, which copies the product's
 * IssuedLicenses into an observable collection and binds the grid to the filtered view.
 * LoadIssuedLicenses later adds licenses missing from that collection. Double-clicking a row
 * passes the chosen license to every handler registered through AddLicenseChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Jalvalix.Licensing.Domain;
using Jalvalix.Licensing.Validation;
using Microsoft.Win32;

namespace LicenseManager
{
    /// <summary>
    /// Interaction logic for LicenseListing.xaml
    /// </summary>
    public partial class LicenseListing : UserControl
    {
        /// <summary>
        /// Rows behind the grid's view; BindListing replaces this collection for each product,
        /// while LoadIssuedLicenses adds to the current one so new licenses appear without
        /// rebinding.
        /// </summary>
        private ObservableCollection<IssuedLicense> _items = new ObservableCollection<IssuedLicense>();
        private Product currentProduct;
        /// <summary>
        /// Multicast delegate invoked by OnLicenseChanged; handlers are combined and removed
        /// through AddLicenseChanged and RemoveLicenseChanged.
        /// </summary>
        private SaveEventHandler licenseChanged;

        public LicenseListing()
        {
            InitializeComponent();
            resetButton.Visibility = Visibility.Hidden;
            clearFilterButton.Visibility = Visibility.Hidden;
            categoryComboBox.Visibility = Visibility.Hidden;
            statusComboBox.Visibility = Visibility.Hidden;
        }

        CollectionView filteredData;
        private CollectionViewSource src;

        public void AddLicenseChanged(SaveEventHandler action)
        {
            licenseChanged += action;
        }
        public void RemoveLicenseChanged(SaveEventHandler action)
        {
            licenseChanged -= action;
        }

        public Product GetProduct()
        {
            return currentProduct;
        }
        public void SetProduct(Product value)
        {
            currentProduct = value;
        }

        public void BindListing()
        {
            // With no product set nothing is rebound, and the grid keeps whatever source it had
            // before.
            if (GetProduct() != null)
            {
                // The filter reruns only on Refresh, so a saved Deleted flag stays visible until
                // this fires. The handler reads src when Saved is raised, so it refreshes the most
                // recently bound view, and it is attached once however often this runs.
                LicenseSupport.GetLicensingRepository().Saved -= Repository_Saved;
                LicenseSupport.GetLicensingRepository().Saved += Repository_Saved;
                // A new collection built from the product's licenses, so the view tracks later Add
                // calls on _items.
                _items = new ObservableCollection<IssuedLicense>(GetProduct().IssuedLicenses);

                //Setup Filtering
                filteredData = new CollectionView(_items);

                // A fresh source per bind, with src_Filter attached, so the old view and its
                // filter are dropped along with the old collection.
                src = new CollectionViewSource();
                src.Source = _items;
                src.Filter += src_Filter;
                // The grid binds to the filtered view rather than to _items, which is what keeps
                // Deleted rows out.
                licenseGrid.ItemsSource = src.View;
            }
        }

        private void Repository_Saved(object sender, EventArgs e)
        {
            // src is assigned in BindListing before this handler is attached, so it is set
            // whenever Saved fires.
            src.View.Refresh();
        }

        private void src_Filter(object sender, FilterEventArgs e)
        {
            IssuedLicense item = (IssuedLicense)e.Item;
            // Only rows whose Deleted flag is false pass, for example a license flagged by
            // deleteButton_Click drops out on the next Refresh.
            e.Accepted = item.Deleted == false;
        }


        private void exportButton_Click(object sender, RoutedEventArgs e)
        {
            if (licenseGrid.SelectedItem != null)
            {
                IssuedLicense license = (IssuedLicense)licenseGrid.SelectedItem;

                SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                dialog.OverwritePrompt = true;
                dialog.Filter = LicenseSupport.ValidationKeyName;

                if (dialog.ShowDialog() == true)
                {
                    // The StreamWriter wraps this stream, and closing the writer closes the file
                    // as well.
                    Stream stream = dialog.OpenFile();

                    TextWriter writer = new StreamWriter(stream);
                    // Writes only the raw license string, without the '=' marker lines that
                    // copyButton_Click adds.
                    writer.Write(license.LicenseString);
                    writer.Flush();
                    writer.Close();
                }
            }
        }

        internal void UpdateLicenseState(LicenseState state)
        {
            // Any state other than Invalid enables export, even with no row selected, until the
            // next selection change sets it again.
            if(state == LicenseState.Invalid) 
            { 
                exportButton.IsEnabled = false; 
            }
            else
            {
                exportButton.IsEnabled = true;
            }
        }

        public void LoadIssuedLicenses()
        {
            // Requires a non-null product; the Contains check skips licenses already in the list,
            // so repeated calls add no duplicates.
            foreach (var item in GetProduct().IssuedLicenses)
            {
                if (_items.Contains(item) == false)
                {
                    _items.Add(item);
                }
            }
        }

        private void licenseGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Delete, export and copy are enabled only while a row is selected.
            bool selected = licenseGrid.SelectedItem != null;
            deleteButton.IsEnabled = selected;
            exportButton.IsEnabled = selected;
            copyButton.IsEnabled = selected;
        }


        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (licenseGrid.SelectedItem != null)
            {
                IssuedLicense license = (IssuedLicense)licenseGrid.SelectedItem;

                var result = MessageBox.Show("Are you sure you wish to delete the license?", "Delete License", MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.OK)
                {
                    // A soft delete, the license stays in the product with its flag set, and the
                    // row leaves the grid when the repository's Saved event refreshes the view.
                    license.Deleted = true;
                    LicenseSupport.GetLicensingRepository().SaveChanges();
                }
            }
        }

        private void copyButton_Click(object sender, RoutedEventArgs e)
        {
            if (licenseGrid.SelectedItem != null)
            {
                IssuedLicense license = (IssuedLicense)licenseGrid.SelectedItem;

                // Puts the license string between two lines of ten '=' characters, with the line
                // breaks coming from inside the verbatim strings.
                Clipboard.SetText(String.Empty.PadRight(10, '=') + @"
" + license.LicenseString + @"
" + String.Empty.PadRight(10, '='));
            }
        }

        private void licenseGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (licenseGrid.SelectedItem != null)
            {
                IssuedLicense license = (IssuedLicense)licenseGrid.SelectedItem;
                // LicenseManagement subscribes here and loads this license into its create panel.
                OnLicenseChanged(license);
            }
        }

        private void OnLicenseChanged(IssuedLicense license)
        {
            // No handler may be attached, so the delegate is checked before it is invoked.
            if (licenseChanged != null)
            {
                licenseChanged(this, new LicenseIssuedEventArgs(license));
            }
        }
    }
}
