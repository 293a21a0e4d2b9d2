using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using JaldeMex.Installer.Manifest.CDSPackage;

namespace JaldeMex.Installer.Manifest.PackageCompatibilty
{
  [Serializable]
  public class PackageCompatibility
  {
    /// <summary>
    /// Gets or sets the codesys packages.
    /// </summary>
    /// <value>The codesys packages.</value>
    [XmlElement("CodesysPackage")]
    public CodesysPackages CodesysPackages { get; set; }

    public PackageCompatibility()
    {
      CodesysPackages = new CodesysPackages();
    }

    public PackageCompatibility(CodesysPackages codesysPackages)
    {
      // A null argument is replaced by an empty list, so either constructor leaves CodesysPackages
      // non-null.
      if (codesysPackages == null)
		    CodesysPackages = new CodesysPackages();
      else
	 	    CodesysPackages = codesysPackages;
    }

    /// <summary>
    /// Gets the entries for the provided package.
    /// </summary>
    /// <param name="package">The package object</param>
    /// <returns>Returns all elements for this specific package.</returns>
    public IEnumerable<CodesysPackage> GetEntriesForPackage(Package package)
    {
      // This is evaluated lazily. A non-GUID Id or an unparsable version throws only during
      // enumeration, and never when the list is empty.
      return from p in CodesysPackages
           where p.Id == Guid.Parse(package.General.Id) && p.VersionRange.Matches(package.General.Version)
             select p;
    }

    /// <summary>
    /// Check compatibility for a package and product name 
    /// </summary>
    /// <param name="package">The package object</param>
    /// <param name="product">The product name</param>
    /// <param name="productVersion">The minimal product version</param>
    /// <returns>Return true, if the product in the version is compatible for that package</returns>
    public bool IsPackageCompatible(Package package, string product, Version productVersion)
    {
      foreach (CodesysPackage codesysPackage in GetEntriesForPackage(package))
      {
        // Product names compare case-insensitively. productVersion must fall inside the entry's
        // range, or equal it exactly when no maximum is given.
        if (codesysPackage.CompatibleProducts.Any(cp => cp.Name.Equals(product, StringComparison.OrdinalIgnoreCase) && cp.VersionRange.IsMatch(productVersion)))
        {
          return true;
        }
      }

      return false;
    }
  }
}
