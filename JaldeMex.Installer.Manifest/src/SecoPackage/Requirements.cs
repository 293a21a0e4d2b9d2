/*
 * Holds Requires groups and flattens their entries. Each view property builds a fresh list on
 * every read, walking groups in order and concatenating their entries, so editing a returned list
 * never changes the groups and duplicates across groups are kept. The views skip validation: a
 * group left at RequiresType.unknown still feeds RequiresSeco but neither RequiresSecoAll nor
 * RequiresSecoAny.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.SecoPackage
{
  public class Requirements :  List<Requires>
  {
    public void Validate()
    {
      // Stops at the first invalid group; its exception propagates unchanged.
      foreach (Requires current in this)
        current.Validate();
    }

    [XmlIgnore]
    public List<RequiresEntry> RequiresProduct
    {
      get
      {
          List<RequiresEntry> sl = new List<RequiresEntry>();
        foreach (Requires current in this)
        {
          if (current.RequiresProduct != null && current.RequiresProduct.Count > 0)
            sl.AddRange(current.RequiresProduct);
        }
        return sl;
      }
    }

    [XmlIgnore]
    public List<RequiresEntry> RequiresSeco
    {
      get
      {
          List<RequiresEntry> sl = new List<RequiresEntry>();
        foreach (Requires requires in this)
        {
          if (requires.RequiresSeco != null && requires.RequiresSeco.Count > 0)
            sl.AddRange(requires.RequiresSeco);
        }
        return sl;
      }
    }

    [XmlIgnore]
    public List<RequiresEntry> RequiresSecoAll
    {
      get
      {
          List<RequiresEntry> sl = new List<RequiresEntry>();
        foreach (Requires requires in this)
        {
          // Example: groups [all: A, B], [any: C], [all: D] yield A, B, D here, C from
          // RequiresSecoAny and A, B, C, D from RequiresSeco.
          if (requires.RequiresSeco != null && requires.RequiresSeco.Count > 0 && requires.RequiresType == RequiresType.all)
            sl.AddRange(requires.RequiresSeco);
        }
        return sl;
      }
    }

    [XmlIgnore]
    public List<RequiresEntry> RequiresSecoAny
    {
      get
      {
          List<RequiresEntry> sl = new List<RequiresEntry>();
        foreach (Requires requires in this)
        {
          if (requires.RequiresSeco != null && requires.RequiresSeco.Count > 0 && requires.RequiresType == RequiresType.any)
            sl.AddRange(requires.RequiresSeco);
        }
        return sl;
      }
    }
  }
}
