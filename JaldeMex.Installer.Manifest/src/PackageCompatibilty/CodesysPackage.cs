/*
 * Describes one package entry by Id, name and version, and the products it is compatible with;
 * CompatibleProducts starts as an empty list.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.PackageCompatibilty
{
	[DebuggerDisplay("{Name} - {Version}")]
	public class CodesysPackage
	{
		private string m_version;

		public Guid Id { get; set; }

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
				// Parsed on every assignment: "1.0-2.0" gives a range, "1.0" an exact match, and
				// null, empty or malformed text throws, including during deserialization.
				VersionRange = new VersionRange(m_version);
			}
		}

		[XmlIgnore]
		public VersionRange VersionRange { get; private set; }

        [XmlElement("CompatibleProduct")]
        public CompatibleProducts CompatibleProducts { get; set; }

		public CodesysPackage()
		{
			CompatibleProducts = new CompatibleProducts();
		}
	}
}
