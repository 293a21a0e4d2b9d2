/*
 * Turns child elements captured by XmlAnyElement into Translation objects on the first read of
 * Translation and caches them; Validate and GetTranslation both use that list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.SecoPackage
{
  public class Translations
  {
    public void Validate()
    {
      if (this.Translation == null || this.Translation.Count == 0)
        throw new Exception("Translations must contain at least one element of type Translation");
    }

    [XmlAnyElement]
    public List<XmlElement> XmlTranslation { get; set; }

    [XmlIgnore]
    private List<Translation> _Translation { get; set; }

    [XmlIgnore]
    public List<Translation> Translation
    {
      get
      {
        try
        {
          // Built once; later changes to XmlTranslation show only after Translation is set to
          // null.
          if (this._Translation == null)
          {
            this._Translation = new List<Translation>();
            foreach (XmlElement element in this.XmlTranslation ?? new List<XmlElement>())
            {
              Translation t = new Translation();
              t.Key = element.Name;
              // Example: <Title><en>Hi</en><de>Hallo</de></Title> gives key Title with en and de;
              // text and comment nodes are skipped and a repeated language keeps the last value.
              foreach (XmlNode child in element.ChildNodes)
                if (child is XmlElement)
                  t.Translations[child.Name] = child.InnerText;
              this._Translation.Add(t);
            }
          }
          return this._Translation;
        }
        catch (Exception)
        {
          // Any failure clears the cache and returns an empty list, so the next read retries the
          // parse.
          this._Translation = null;
          return new List<Translation>();
        }
      }
      set
      {
        this._Translation = value;
      }
    }

    public Translations()
    {
    
    }

    public string GetTranslation(string Key, string Language)
    {
      // The first key match wins; an unknown key returns an empty string.
      foreach (Translation translation in this.Translation)
      {
        if (translation.Key == Key)
          return translation.GetTranslation(Language);
      }
      return string.Empty;
    }
  }
}
