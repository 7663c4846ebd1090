/*
 * Code-behind for the main window that checks the license in the background and shows the result.
 * The load handler starts a BackgroundWorker license check and a silent updater. Completed takes
 * the check's result and updates the product list, the license view and the text fields. If the
 * license is invalid or missing, it opens the license popup once on its own, then may show a tip.
 * Each popup either closes the window for one edition or re-runs the check, and closing the window
 * stops the updater.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Jalvalix.Licensing.Domain;
using Jalvalix.Licensing.Shared;
using Jalvalix.Licensing.Validation;
using LicenseManager.Windows;

namespace LicenseManager
{
    /// <summary>
    /// Main Window.
    /// </summary>
    public sealed partial class MainScreen
    {
        /// <summary>
        /// Created by SilentUpdate when the window loads and stopped in OnClosing.
        /// </summary>
        private SessionTimer _autoUpdater;
        /// <summary>
        /// Counts every license popup opened, whether automatic or from the menu. Completed only
        /// checks whether it is still zero.
        /// </summary>
        private int _licensePopupCount = 0;

        /// <summary>
        /// Constructor that instantiates the main screen.
        /// </summary>
        public MainScreen()
        {
            try
            {
                TheTip = DisplayState.None;
                InitializeComponent();
                
                // Both views start in the None state until Completed supplies the real state from
                // the background check.
                ProductListView.UpdateAddButtonState(LicenseState.None);
                LicenseView.ApplyLicenseState(LicenseState.None);

                AppLogger.Debug(StringResolver.LookupString(-30005933));
            }
            catch (Exception ex)
            {
                AppLogger.Debug(StringResolver.LookupString(-30005900), ex);
                throw;
            }
        }

        /// <summary>
        /// Holds the tip chosen by DetermineTheTip for the latest check. DoTheTip reads it at the
        /// end of Completed.
        /// </summary>
        private DisplayState TheTip { get; set; }


        #region Private methods

        /// <summary>
        /// Creates and sets up the updater to automatically and silently update the licensing software.
        /// </summary>
        private void SilentUpdate()
        {
            _autoUpdater = new SessionTimer(StringResolver.LookupString(-30005906));
            // Forty-five minutes is the longest duration handed to the silent update.
            var maximumUpdateDuration = new TimeSpan(0, 45, 0);
            _autoUpdater.SetProductNameForDisplay(StringResolver.LookupString(-30005806));
            _autoUpdater.StartSilently(true, true, maximumUpdateDuration);
        }

        /// <summary>
        /// Checks the license in the background.
        /// </summary>
        private void GetLicenseState()
        {
            // The worker runs the check off the UI thread. Because it is created on the UI thread,
            // RunWorkerCompleted is raised back there, so Completed can touch controls.
            var licenseWorker = new BackgroundWorker();
            licenseWorker.DoWork += (sender, e) =>
            {
                try
                {
                    LicenseValidator validator = LicenseSupport.CreateLicenseValidator();
                    // The result travels through e.Result to Completed, which casts it back to
                    // LicenseValidationResult.
                    e.Result = validator.CheckLicense();
                }
                catch (Exception ex)
                {
                    AppLogger.Debug(StringResolver.LookupString(-30006211), ex);
                    // After this rethrow, e.Error is set, and reading e.Result in Completed
                    // throws, so Completed logs and rethrows too.
                    throw;
                }
            };

            // Each call builds a new worker and subscription, so every re-check from
            // ShowLicensePopup runs on a fresh one.
            licenseWorker.RunWorkerCompleted += Completed;

            licenseWorker.RunWorkerAsync();
        }

        private void Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                LicenseValidationResult validationResult = (LicenseValidationResult) e.Result;

                ProductListView.UpdateAddButtonState(validationResult.State);
                LicenseView.ApplyLicenseState(validationResult.State);

                // The tip is decided here but shown only after all fields are filled in.
                DetermineTheTip(validationResult);

                this.VersionText.Text = LicenseSupport.GetAssemblyVersion().ToString(3);

                // Either issue means there is no usable license data. Placeholder strings replace
                // the license fields, and the max version is cleared.
                if (validationResult.Issues.Contains(LicenseIssue.Invalid) || validationResult.Issues.Contains(LicenseIssue.NoFile))
                {
                    this.ProductNameText.Text = StringResolver.LookupString(-30005800);
                    this.LicenseeText.Text = StringResolver.LookupString(-30005815);
                    this.ExpiryText.Text = StringResolver.LookupString(-30005766);
                    this.MaxVersionText.Text = string.Empty;

                    // The counter stops an endless loop. ShowLicensePopup re-runs the check, and a
                    // licence that is still invalid would open the dialog again. So the automatic
                    // prompt fires only on the first failed check. The menu item can still open it
                    // any time.
                    if (_licensePopupCount == 0)
                        ShowLicensePopup();
                }
                else
                {
                    this.ProductNameText.Text = validationResult.License.Product.LicenseName;
                    // A license with no end date shows an empty expiry.
                    this.ExpiryText.Text = validationResult.License.ValidUntil == null ? string.Empty : validationResult.License.ValidUntil.Value.ToShortDateString();
                    this.LicenseeText.Text = validationResult.License.LicensedTo;
                    this.MaxVersionText.Text = validationResult.License.Product.MaxVersion.ToString();
                }

                DoTheTip();
            }
            catch (Exception ex)
            {
                AppLogger.Debug(StringResolver.LookupString(-30005788), ex);
                throw;
            }
        }

        private void DetermineTheTip(LicenseValidationResult validationResult)
        {
            // Resetting first means a tip from an earlier check never carries over.
            TheTip = DisplayState.None;

            // Only Valid and Expired go further. Any other state keeps None and leaves the marker
            // file untouched.
            if (validationResult.State != LicenseState.Valid && validationResult.State != LicenseState.Expired)
                return;

            string dataDirectory = (string)AppDomain.CurrentDomain.GetData(StringResolver.LookupString(-30003005));
            string filepath = Path.Combine(dataDirectory, StringResolver.LookupString(-30006261));

            // On the first run the marker file is written with the executable's version info, and
            // its creation time later dates that run. An expired license on that first run gets
            // the Expired tip.
            if (!File.Exists(filepath))
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                File.WriteAllText(filepath, versionInfo.ToString());

                if (validationResult.State == LicenseState.Expired)
                    TheTip = DisplayState.Expired;
            }
            else if (validationResult.State == LicenseState.Expired)
            {
                TimeSpan ageOfFile = DateTime.UtcNow - File.GetCreationTimeUtc(filepath);
                // A file created 3 days ago falls inside 2 to 5 days and reaches the random draw.
                // At 6 days old, no tip is chosen.
                if (ageOfFile.TotalDays >= 2 && ageOfFile.TotalDays <= 5)
                {
                    var randomizer = new Random();
                    // Next(100) returns 0 to 99, so only 26 to 99 pass, a 74 in 100 chance of the
                    // install note.
                    if (randomizer.Next(100) > 25)
                    {
                        TheTip = DisplayState.ShowInstallNote;
                    }
                }
            }
        }

        private void DoTheTip()
        {
            // A tip appears only when one was chosen and the EnableTips user setting is on.
            if (TheTip != DisplayState.None && Properties.Settings.Default.EnableTips)
            {
                TipsPopup tipsPopup = new TipsPopup(TheTip);
                tipsPopup.Owner = Window.GetWindow(this);
                tipsPopup.ShowDialog();
            }
        }

        /// <summary>
        /// Opens the contact link.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        private void Contact_Click(object sender, RoutedEventArgs e)
        {
            // Hands the resolved contact string to Process.Start to open.
            Process.Start(StringResolver.LookupString(-30006204));
        }

        /// <summary>
        /// Re-checks the license.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        private void ReCheck_Click(object sender, RoutedEventArgs e)
        {
            // This also raises the counter, so the automatic prompt in Completed will not fire
            // afterwards.
            ShowLicensePopup();
        }

        private void ShowLicensePopup()
        {
            // Raised before the dialog, so the re-check this popup triggers finds it nonzero and
            // does not reopen the popup.
            _licensePopupCount++;

            LicensePopup popup = new LicensePopup();
            popup.Owner = Window.GetWindow(this);
            popup.ShowDialog();

            // After the dialog closes, a fresh validator tests the edition. A match closes this
            // window, and anything else re-runs the background check.
            if (LicenseSupport.CreateLicenseValidator().IsEdition(StringResolver.LookupString(-30002499)))
            {
                this.Close();
            }
            else
            {
                GetLicenseState();
            }
        }
   
        #endregion

        #region Events
        private void MainScreen_Loaded(object sender, RoutedEventArgs e)
        {
            // The check runs asynchronously, so the updater starts without waiting for its result.
            GetLicenseState();
            SilentUpdate();
        }

        private void MainTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors such as list views inside the
            // tabs, so only the tab control's own changes are handled.
            if (e.OriginalSource != MainTabs)
                return;

            e.Handled = true;

            // Switching tabs resets the view being left and loads the one being shown.
            if (MainTabs.SelectedItem == ProductsTab)
            {
                LicenseView.Reset();
                ProductListView.LoadProducts();
            }

            if (MainTabs.SelectedItem == LicenseTab)
            {
                ProductListView.ResetView();
                LicenseView.LoadProducts();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Stops the updater before the base closing logic runs.
            _autoUpdater.Stop();
            base.OnClosing(e);
        }


        #endregion Events
    }
}
