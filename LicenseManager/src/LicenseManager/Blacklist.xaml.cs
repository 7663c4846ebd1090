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
        ObservableCollection<IssuedLicense> activity = new ObservableCollection<IssuedLicense>();
        #endregion

        #region Constructor
        public Blacklist()
        {
            InitializeComponent();

            SetupListData();
        }
        #endregion

        #region Second Methods
        private void SetupListData()
        {
            LicenseList.ItemsSource = activity;
        }
        #endregion

    }
}
