/*
 * Names a compatible product and its version; setting Version re-parses it into VersionRange, so
 * "2.0-3.1" accepts 2.0 through 3.1 and malformed text throws.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.PackageCompatibilty
{
	[DebuggerDisplay("{Name} - {Version}")]
	public class CompatibleProduct
	{
		private string m_version;

		public string Name { get; set; }

		public string Version
		{
			get
			{
				return m_version;
			}

			set
			{
				m_version = value;
				VersionRange = new VersionRange(m_version);
			}
		}

		[XmlIgnore]
		public VersionRange VersionRange { get; private set; }
	}
}
