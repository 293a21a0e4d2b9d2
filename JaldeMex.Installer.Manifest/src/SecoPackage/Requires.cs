/*
 * One requirement group read from a Requires element: a type attribute plus either Product or Seco
 * child entries, never both. Validate enforces that shape and then validates each entry.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.SecoPackage
{
  public class Requires
  {
    public Requires()
    {
      // XmlSerializer calls this constructor and sets the type only when the attribute is present,
      // so a missing type stays unknown and Validate rejects it.
      this.RequiresType = RequiresType.unknown;
    }

    public void Validate()
    {
      if (this.RequiresType == RequiresType.unknown)
        throw new Exception("Requires/Type must be all or any");
      if (this.RequiresProduct == null || this.RequiresProduct.Count == 0)
      {
        if (this.RequiresSeco == null || this.RequiresSeco.Count == 0)
          throw new Exception("Requires must have at least one subnode of Type Seco or Product");
      }
      // Example: type="all" with two Seco children passes; adding one Product child fails here.
      if (this.RequiresProduct != null && this.RequiresProduct.Count != 0 && (this.RequiresSeco != null && this.RequiresSeco.Count != 0))
        throw new Exception("Requires must not have mixed subnodes of Type Seco or Product");
      // Entries are validated Product first, then Seco; the first bad entry's exception ends
      // validation.
      if (this.RequiresProduct != null)
      {
        using (List<RequiresEntry>.Enumerator enumerator = this.RequiresProduct.GetEnumerator())
        {
          while (enumerator.MoveNext())
            enumerator.Current.Validate();
        }
      }
      if (this.RequiresSeco == null)
        return;
      using (List<RequiresEntry>.Enumerator enumerator = this.RequiresSeco.GetEnumerator())
      {
        while (enumerator.MoveNext())
          enumerator.Current.Validate();
      }
    }

    [XmlAttribute("type")]
    public RequiresType RequiresType { get; set; }

    [XmlElement("Product")]
    public List<RequiresEntry> RequiresProduct { get; set; }

    [XmlElement("Seco")]
    public List<RequiresEntry> RequiresSeco { get; set; }
  }
}
