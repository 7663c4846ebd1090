using System;

namespace Jalvalix.Licensing.Shared
{
	/// <summary>
	/// A semantic version information class
	/// </summary>
	/// <remarks>
	/// Supports semantic versions as seen on http://semver.org/
	/// Built up as <see cref="Major"/>.<see cref="Minor"/>.<see cref="Patch"/>-<see cref="Prerelease"/>+<see cref="Build"/>
	/// Example: 5.0.4561-beta2
	/// </remarks>
	internal sealed partial class VersionNumber
	{
		/// <summary>
		/// The primary version, a value of 0 indicates that the software is still in an early development stage
		/// </summary>
		internal int Major;

		internal int Minor;

		internal int Patch;

		/// <summary>
		/// Version tag, contains a identifier and a number indicating the stage of development and the iteration of the software in said stage
		/// </summary>
		/// <example>beta1</example>
		internal string Prerelease;

		/// <summary>
		/// Build identifier, contains identifiers that seperate build iterations, as well as a optional build identifier
		/// </summary>
		/// <example>alpha.1.2beta03</example>
		public string Build;

		/// <summary>
		/// Tags may be null; ToString then omits them.
		/// </summary>
		internal VersionNumber(int major, int minor, int patch, string prerelease, string build)
		{
			Major = major;
			Minor = minor;
			Patch = patch;
			Prerelease = prerelease;
			Build = build;
		}

		public override string ToString()
		{
			// Null or empty tags add no "-" or "+" separator, so "1.2.3" prints without a trailing
			// dash.
			string prerelease = string.IsNullOrEmpty(Prerelease) ? string.Empty : "-" + Prerelease;
			string build = string.IsNullOrEmpty(Build) ? string.Empty : "+" + Build;
			return Major + "." + Minor + "." + Patch + prerelease + build;
		}

		internal static bool CanParse(string version)
		{
			if (version == null)
			{
				return false;
			}

			bool num = true;
			int outNum;

			// Split on all three separators, so "1.2.3-beta.1" yields five pieces and only the
			// first three must be integers.
			var versionArray = version.Split('.', '-', '+');
			if (versionArray.Length >= 1)
			{
				num &= int.TryParse(versionArray[0], out outNum);
			}
			if (num && versionArray.Length >= 2)
			{
				num &= int.TryParse(versionArray[1], out outNum);
			}
			if (num && versionArray.Length >= 3)
			{
				num &= int.TryParse(versionArray[2], out outNum);
			}
			return num && !(versionArray.Length < 3);
		}

		/// <summary>
		/// Parses a valid semantic 2.0.0 string into a VersionNumber instance
		/// </summary>
		/// <remarks>If more than one "-" or "+" character is present the parsing of prerealease/build number will probably not do what you are thinking.</remarks>
		/// <param name="version">Input string to parse from</param>
		/// <returns>The resulting VersionNumber</returns>
		/// <exception cref="ArgumentException">If the string is not valid semantic 2.0.0</exception>
		internal static VersionNumber Parse(string version)
		{
			if (!CanParse(version))
			{
				// Null input also lands here, since CanParse rejects it.
				throw new ArgumentException($"The string {version} is not a valid semantic 2.0.0 string");
			}

			var versionInfo = new VersionNumber();

			// split out the major, minor and rev versions (rev includes prerelease and build)
			string[] parts = version.Split(new char[] { '.', '-', '+' }, 4);
			versionInfo.Major = int.Parse(parts[0]);
			versionInfo.Minor = int.Parse(parts[1]);
			versionInfo.Patch = int.Parse(parts[2]);

			// special sections, we need to figure out what the charachter is and then seperate it
			// this approach can fail with something like 1.2.3-1-2, if the order of prerelease and build is flipped
			int revSeparatorsLength = parts[0].Length + parts[1].Length + parts[2].Length + 2;
			if (revSeparatorsLength < version.Length)
			{
				// Searches backward from that offset, so the patch separator itself counts; for
				// "1.2.3-beta" it is found at 5.
				if (version.LastIndexOfAny("-+".ToCharArray(), revSeparatorsLength) > 0)
				{
					// we know this release has either a prerelease or a build tag, so find one of them
					int startIndex = version.IndexOfAny("-+".ToCharArray(), revSeparatorsLength);
					// now find the other
					int endIndex = version.IndexOfAny("-+".ToCharArray(), startIndex + 1);
					// The second tag is stored first; the substring below then trims the first tag
					// so it stops before the second separator.
					if (endIndex > 0)
					{
						// both are in the string, this is s tuff like 1.2.4-alpha+build1
						SetPrereleaseOrBuild(versionInfo, version.Substring(endIndex));
					}
					else
					{
						// we only have one of build or prerelease in the string, so it's either end of the string, or we don't have it
						endIndex = version.Length;
					}
					// set the field in the artifact that has been identified in the above if/else chain, to capture the string up until the index specified in endIndex
					SetPrereleaseOrBuild(versionInfo, version.Substring(startIndex, endIndex - startIndex));
				}
			}
			return versionInfo;
		}

		/// <summary>
		/// Strings starting with neither "-" nor "+" leave both fields unchanged.
		/// </summary>
		private static void SetPrereleaseOrBuild(VersionNumber versionInfo, string str)
		{
			if (str.StartsWith("-"))
			{
				versionInfo.Prerelease = str.Substring(1); // strip the -
			}
			if (str.StartsWith("+"))
			{
				versionInfo.Build = str.Substring(1); // strip the +
			}
		}
	}
} // namespace
