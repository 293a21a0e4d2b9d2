/*
 * Shared XML-mapped building blocks for installer manifests. They cover text entries keyed by a
 * lang attribute and gathered into translatable lists, attribute holders for file, size and
 * checksum, and product information classes layered by inheritance. A generic reader deserializes
 * a manifest file. GeneralInformation's Name, Description and DisplayName are TranslatableElement
 * lists, and the list's indexer picks one text by language. GenericSerializer skips comments,
 * processing instructions and whitespace while reading, and on any failure it logs the error and
 * returns a default result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using JaldeMex.Installer.Logging;
using System.Linq;

namespace JaldeMex.Installer.Manifest
{
    /// <summary>
    /// A list of ElementWithLang entries for one piece of text, and the indexer chooses which
    /// entry's Text to return.
    /// </summary>
    public class TranslatableElement : List<ElementWithLang>
    {
        [XmlAnyElement]
        public List<XmlElement> Translations { get; set; }

        [XmlIgnore]
        public string this[string expectedLanguage]
        {
            get
            {
                // Lookup order is an exact language match first, then the entry tagged "en", then
                // the first entry. Example: entries de and fr asked for "it" give the de text. An
                // empty list makes First throw InvalidOperationException.
                var element = this.FirstOrDefault(e => e.Language == expectedLanguage);

                if(element == null)
                {
                    element = this.FirstOrDefault(e => e.Language == "en")
                                ?? this.First();
                }

                return element.Text;
            }
        }
    }

    /// <summary>
    /// Adds a Visibility element and an id attribute to the translatable texts inherited from
    /// GeneralInformation.
    /// </summary>
    public class ProductInformation : GeneralInformation
    {
        [XmlElement("Visibility")]
        public string Visibility { get; set; }
        [XmlAttribute("id")]
        public string Id{ get; set; }
    }

    public class ProductVersionInformation : ProductInformation {
        [XmlElement("Status")]
        public string Status { get; set; }
        [XmlElement("Rating")]
        public string Rating { get; set; }
    }

    public class ProductLanguages {
        [XmlElement("Language")]
        public List<JaldeMex.Installer.Manifest.SecoPackage.ProductLanguage> Languages { get; set; }
    }

    public class GeneralInformation
    {
        [XmlElement("Name")]
        public TranslatableElement Name { get; set; }
        [XmlElement("Description")]
        public TranslatableElement Description { get; set; }
        //SMGen
        [XmlElement("DisplayName")]
        public TranslatableElement DisplayName { get; set; }
    }

    public class ElementWithLang
    {
        [XmlAttribute("lang")]
        public string Language { get; set; }
        [XmlText]
        public string Text { get; set; }
    }

    public  class ElementWithMinVersion
    {
        [XmlAttribute(AttributeName = "minVersion")]
        public string MinVersion { get; set; }
    }

    public class ElementWithFile
    {
        [XmlAttribute(AttributeName = "file")]
        public string File { get; set; }
        [XmlAttribute(AttributeName = "size")]
        public string Size { get; set; }
    }

    public class ElementFileWithLang
    {
        [XmlAttribute(AttributeName = "file")]
        public string File { get; set; }
        [XmlAttribute(AttributeName = "lang")]
        public string Language { get; set; }
        [XmlAttribute(AttributeName = "size")]
        public string Size { get; set; }
    }
    public class ElementWithStringContent
    {
        [XmlAttribute(AttributeName = "stringContent")]
        public string StringContent { get; set; }
    }
    /// <summary>
    /// Adds a sha256 attribute to the file and size attributes. All values stay raw strings, so no
    /// format or size check happens here.
    /// </summary>
    public class ElementWithFileAndChecksum : ElementWithFile
    {
        [XmlAttribute(AttributeName = "sha256")]
        public string Sha256 { get; set; }
    }

    /// <summary>
    /// T only fixes the cast of the result. The XmlSerializer is built from the type argument, so
    /// type must be T or a type castable to it.
    /// </summary>
    public class GenericSerializer<T>
    {
        public static T ReadManifestFromFile(string filePath, Type type)
        {
            XmlReaderSettings settings = new XmlReaderSettings()
            {
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                IgnoreWhitespace = true
            };

            // Stays default(T), which is null for reference types, when opening, parsing or
            // casting fails; that is the caller's only sign of failure.
            T manifest = default(T);

            StreamReader streamReader = null;

            try
            {
                streamReader = new StreamReader(filePath);

                XmlSerializer serializer = new XmlSerializer(type);

                XmlReader xmlReader = XmlReader.Create(streamReader, settings);

                // An InvalidCastException from a deserialized object that is not a T is caught
                // below, the same way as a parse error.
                manifest = (T)serializer.Deserialize(xmlReader);
            }
            catch (Exception ex)
            {
                // The message and stack trace are logged, and the exception is not rethrown.
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
            }
            finally
            {
                // The reader is null here only if the StreamReader constructor itself failed, for
                // example on a missing file.
                if (streamReader != null)
                {
                    streamReader.Close();
                }
            }

            return manifest;
        }
    }

    // Public classes

    public class Icon : ElementWithFile
    {
    }
}
