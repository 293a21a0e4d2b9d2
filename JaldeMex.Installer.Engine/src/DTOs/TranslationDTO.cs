using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Engine.DTOs
{
    public class TranslationDTO
    {
        /// <summary>
        /// This is the name of the item being translated
        /// </summary>
        public String Key { get; set; }

        public Dictionary<String, String> Translations { get; set; }
    }

    /// <summary>
    /// Holds one TranslationDTO per item, each with its own Translations dictionary.
    /// </summary>
    public class TranslationsDTO
    {
        public IReadOnlyCollection<TranslationDTO> Translation { get; set; }
    }
}
