/*
 * Shows the repository's non-deleted products in a list box and opens the new-product dialog.
 * LoadProducts must run first: it fills the repository's local observable collection from a query
 * and binds the list through a CollectionViewSource whose filter hides Deleted products. A handler
 * on the repository's Saved event refreshes that view, so a product deleted from its edit window
 * disappears after the save.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvalix.Licensing.Domain;
using Jalvalix.Licensing.Validation;

namespace LicenseManager
{
    /// <summary>
    /// Interaction logic for Productlist.xaml
    /// </summary>
    public partial class Productlist : UserControl
    {
        private CollectionView _collection;
        private ObservableCollection<Product> _observableCollection;
        private CollectionViewSource _viewSource;

        public Productlist()
        {
            InitializeComponent();
        }

        internal void UpdateAddButtonState(LicenseState state)
        {
            // The default LicenseState disables adding products; any other state enables it.
            if (state == default(LicenseState))
            {
                AddProductButton.IsEnabled = false;
            }
            else
            {
                AddProductButton.IsEnabled = true;
            }
        }

        public void LoadProducts()
        {
            // Null is passed to SetLicensingRepository before anything else, and every later
            // GetLicensingRepository call in this method, including the Saved subscription, uses
            // whatever repository that leaves in place.
            LicenseSupport.SetLicensingRepository(null);
            var query = LicenseSupport.GetLicensingRepository().Find<Product>(p => !p.Deleted);
            _observableCollection = LicenseSupport.GetLicensingRepository().GetLocalObservable<Product>();
            _collection = new CollectionView(_observableCollection);
            // A refresh after each save hides products just marked Deleted. The lambda reads
            // _viewSource when it runs, so no save may fire before _viewSource is assigned below.
            LicenseSupport.GetLicensingRepository().Saved += (a, b) => _viewSource.View.Refresh();
            // Enumerating the query here loads the matching products into the local collection
            // that the view is built on.
            foreach (var p in query)
            {
                _observableCollection.Add(p);
            }
            _collection.Filter = f => !((Product) f).Deleted;

            _viewSource = new CollectionViewSource();
            _viewSource.Source = _observableCollection;
            _viewSource.Filter += ProductsView_Filter;
            ProductsListBox.ItemsSource = _viewSource.View;
        }

        /// <summary>
        /// Re-evaluated for each item whenever the view is refreshed, which the Saved handler does
        /// after every save.
        /// </summary>
        private void ProductsView_Filter(object sender, FilterEventArgs e)
        {
            var product = (Product) e.Item;
            e.Accepted = !product.Deleted;
        }

        public void ResetView()
        {
        }

        private void NewProduct_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the window closes. Afterwards, products in the repository's
            // local collection that are not yet listed are appended; the Contains check prevents
            // duplicates.
            var newProduct = new NewProductWindow {Owner = Window.GetWindow(this)};
            newProduct.ShowDialog();

            foreach (var product in LicenseSupport.GetLicensingRepository().GetLocalObservable<Product>())
            {
                if (_observableCollection.Contains(product)) continue;
                _observableCollection.Add(product);
            }
        }
    }
}
