/*
 * Shows blacklisted issued licenses: the constructor builds the XAML controls and binds
 * LicenseList to an observable collection, so items later added to that collection appear in the
 * list without rebinding it.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Jalvalix.Licensing.Domain;

namespace LicenseManager
{
    public partial class Blacklist : UserControl
    {
        #region Object Properties
        ObservableCollection<IssuedLicense> blacklistedLicenses = new ObservableCollection<IssuedLicense>();
        #endregion

        #region Constructor
        public Blacklist()
        {
            InitializeComponent();

            SetupListData();
        }
        #endregion

        #region Methods
        private void SetupListData()
        {
            LicenseList.ItemsSource = blacklistedLicenses;
        }
        #endregion

    }
}
