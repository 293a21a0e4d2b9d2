/*
 * A List of CodesysPackage entries that adds no members of its own.
 */
using System.Collections.Generic;

namespace JaldeMex.Installer.Manifest.PackageCompatibilty
{
	public class CodesysPackages : List<CodesysPackage>
	{
	}
}
