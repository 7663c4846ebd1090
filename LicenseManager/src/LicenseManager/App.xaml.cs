/*
 * Runs at startup: creates the logger, merges the list styles, checks the license and shows a
 * message box for an invalid, wrong-PC or soon-expiring license, then picks the first window by
 * licensed edition. The license result only drives these messages and pauses, since startup always
 * continues and a StartupUri is always set.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using Jalvalix.Licensing.Validation;

namespace LicenseManager
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            AppLogger.Create();
            // Productlist's items use the ProductTemplate, whose buttons ListBoxStyles handles.
            Resources.MergedDictionaries.Add(new ResourceDictionaries.ListBoxStyles());

            // Check our license
            var validator = LicenseSupport.CreateLicenseValidator();
            // The result's State, Issues, RawLicenseData and ExpirationDate drive every branch
            // below, and the same validator is used again for the edition check.
            var logResult = validator.CheckLicense();
            // An invalid result whose raw license data is blank shows no message at all.
            if (logResult.State == LicenseState.Invalid)
            {
                // License data exists but is not valid
                if (!string.IsNullOrWhiteSpace(logResult.RawLicenseData))
                {
                    // Blacklisted or Compromised is checked before Stolen, so a license with both
                    // shows the Launch Failure text; the sleeps hold the UI thread before and
                    // after the dialog.
                    if (logResult.Issues.Contains(LicenseIssue.Blacklisted) || logResult.Issues.Contains(LicenseIssue.Compromised))
                    {
                        Thread.Sleep(3000);
                        MessageBox.Show("Access has failed - please contact Redwood Systems for assistance.", "Launch Failure");
                        Thread.Sleep(5000);
                    }
                    else if (logResult.Issues.Contains(LicenseIssue.Stolen))
                    {
                        MessageBox.Show("You have run into a configuration problem. Please contact Redwood Systems for assistance.", "Configuration Problem");
                        Thread.Sleep(1500);
                    }
                    else
                    {
                        MessageBox.Show("Access has failed - please contact Redwood Systems for assistance.", "Launch Failure");
                        Thread.Sleep(5000);
                    }
                }
            }
            else if (logResult.Issues.Contains(LicenseIssue.InvalidPC))
            {
                // Reached only when the state is not Invalid, so a wrong-PC issue on an otherwise
                // usable license gets this warning and skips the expiry notice.
                MessageBox.Show("You have run into a configuration problem. Please contact Redwood Systems for assistance.", "Configuration Problem");
            }
            else
            {
                // Notify pending expiration
                if (logResult.ExpirationDate != null)
                {
                    // ExpirationDate is taken as UTC; a date already past gives a negative span,
                    // which lands in the 'expire today' branch below.
                    var timeRemaining = logResult.ExpirationDate.Value.Subtract(DateTime.UtcNow);
                    if (timeRemaining.TotalHours < 72)
                    {
                        if (timeRemaining.TotalHours > 24)
                        {
                            // Only for more than 24 and less than 72 hours left, e.g. 50.4 hours
                            // left shows '50 Hour(s)'.
                            MessageBox.Show("NOTE: the license will expire in " + Math.Round(timeRemaining.TotalHours) +
                                            " Hour(s)", "License Expiration");
                        }
                        else
                        {
                            MessageBox.Show("NOTE: the license will expire today.", "License Expiration");
                        }
                    }
                }
            }
            // Open the screen for the licensed edition
            if (validator.IsEdition("Database Edition"))
            {
                // Database Edition opens MainScreen; any other result of IsEdition opens
                // MainWindow.
                Current.StartupUri = new Uri("MainScreen.xaml", UriKind.Relative);
            }
            else
            {
                Current.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
            }
        }
    }
}
