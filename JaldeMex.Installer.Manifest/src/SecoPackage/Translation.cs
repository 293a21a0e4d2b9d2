/*
 * One translation key with its text per language code, looked up with the default case-sensitive
 * dictionary comparer.
 */
using System.Collections.Generic;

namespace JaldeMex.Installer.Manifest.SecoPackage
{
  public class Translation
  {
    public string Key { get; set; }

    public Dictionary<string, string> Translations { get; set; }

    public Translation()
    {
      this.Translations = new Dictionary<string, string>();
    }

    public string GetTranslation(string Language)
    {
      if (this.Translations.ContainsKey(Language))
        return this.Translations[Language];
      // Unknown languages fall back to "en"; if that is missing too, the indexer throws
      // KeyNotFoundException.
      return this.Translations["en"];
    }
  }
}
