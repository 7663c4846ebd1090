/*
 * Holds a license's product, licensee, optional expiry, serial and key; setters are internal, so
 * values can only be assigned inside this assembly.
 */
using System;

namespace Jalvalix.Licensing.Shared
{
	public sealed class LicenseInformation
	{
		public LicensedProductInformation Product { get; internal set; }
		public string LicensedTo { get; internal set; }
		public DateTime? ValidUntil { get; internal set; }
		public Guid Serial { get; internal set; }
		public string LicenseKey { get; internal set; }
	}
}
