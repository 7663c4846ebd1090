using System;
using System.Collections.Generic;
using Jalvalix.Licensing.Shared;

namespace Jalvalix.Licensing.Validation
{
    /// <summary>
    /// What a <see cref="LicenseValidator"/> found when it checked a licence.
    /// </summary>
    public sealed class LicenseValidationResult
    {
        internal LicenseValidationResult()
        {
            Issues = new List<LicenseIssue>();
        }

        public LicenseState State { get; internal set; }
        public List<LicenseIssue> Issues { get; private set; }
        /// <summary>
        /// The licence text that was checked; null when none was stored.
        /// </summary>
        public string RawLicenseData { get; internal set; }
        /// <summary>
        /// The licence's ValidUntil, or the end of a running trial.
        /// </summary>
        public DateTime? ExpirationDate { get; internal set; }
        /// <summary>
        /// The checked licence's details, set when it was signed for this product and version.
        /// </summary>
        public LicenseInformation License { get; internal set; }
    }
}
