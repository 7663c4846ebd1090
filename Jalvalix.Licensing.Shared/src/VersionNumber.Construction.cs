namespace Jalvalix.Licensing.Shared
{
	internal sealed partial class VersionNumber
	{
		/// <summary>
		/// An empty version that Parse fills part by part.
		/// </summary>
		private VersionNumber()
		{
		}
	}
}
