/*
 * Maps a package manifest to and from XML through XmlSerializer and checks it for plausibility.
 * The SecoPackage root holds identity, version, description, class paths, installation items, MSI
 * codes, licenses and disc space. Its version is kept as a comparable ManifestVersion object
 * behind two string properties. The sub-structures carry their own Validate methods, which
 * SecoPackage.Validate calls in turn, stopping at the first exception. DiscSpace and DiscSpaces
 * collect required sizes per language and location type and can add or subtract whole
 * requirements. Static helpers share one lazily created serializer for reading and writing
 * strings, files and XmlDocuments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using System.Diagnostics;

namespace JaldeMex.Installer.Manifest.SecoPackage
{
    #region file structure

    /// <summary>
    /// XmlSerializer creates instances through the public parameterless constructor below, so its
    /// defaults apply to any element or attribute absent from the input.
    /// </summary>
    [Serializable()]
    [XmlRoot("SecoPackage")]
    public class SecoPackage
    {
        #region Reference/Version/Name

        /// <summary>
        /// Written as the REV attribute; it keeps the constructor's value of 4 when the attribute
        /// is absent.
        /// </summary>
        [XmlAttribute("REV")]
        public int Reference  { get; set; }
        [XmlElement("Name")]
        public string Name { get; set; }
        [XmlElement("NameWithTranslations")]
        public TranslatableElement NameWithTranslations { get; set; }
        /// <summary>
        /// Read-only, so XmlSerializer does not write it. It yields the SecoFile name without
        /// directory or extension, for example Tool for C:\pkgs\Tool.xml, or an empty string when
        /// there is no SecoFile or file.
        /// </summary>
        public string Label
        {
            get 
            {
                return SecoFile?.File != null ? Path.GetFileNameWithoutExtension(SecoFile?.File) : string.Empty;
            } 
        }
        [XmlElement("Vendor")]
        public string Vendor { get; set; }
        /// <summary>
        /// Not serialized itself. The Version and Build string properties read and write its two
        /// parts.
        /// </summary>
        [XmlIgnore]
        public ManifestVersion ManifestVersion { get; set; }
        [XmlElement("Version")]
        public string Version 
        {
            // A missing version is written as an empty Version element. On reading, that empty
            // text fails to parse and leaves ManifestVersion null.
            get { return ManifestVersion != null && ManifestVersion.Version != null ? ManifestVersion.Version.ToString() : string.Empty; }
            set 
            { 
                // Whichever of Version and Build is read first creates the ManifestVersion with
                // the other part null. The second setter then fills in its part, so the order of
                // the two elements does not matter.
                if(this.ManifestVersion == null)
                {
                    System.Version newVersion;
                    // A string that does not parse is ignored and the previous value stays, so a
                    // bad Version only shows up later as a Validate error.
                    if(System.Version.TryParse(value, out newVersion))
                    {
                        this.ManifestVersion = new ManifestVersion(new System.Version(value), null);
                    }
                }
                else
                {
                    System.Version newVersion;
                    if (System.Version.TryParse(value, out newVersion))
                    {
                        this.ManifestVersion.Version = newVersion;
                    }
                }
                
            }
        }
        [XmlElement("Build")]
        public string Build 
        {
            get { return ManifestVersion != null && ManifestVersion.Build != null ? ManifestVersion.Build.ToString() : string.Empty; }
            set
            {
                if (this.ManifestVersion == null)
                {
                    System.Version newBuild;
                    if (System.Version.TryParse(value, out newBuild))
                    {
                        // A Build read before Version creates the object with a null Version, and
                        // Validate reports that until a valid Version arrives.
                        this.ManifestVersion = new ManifestVersion(null, newBuild);
                    }
                }
                else
                {
                    System.Version newBuild;
                    if (System.Version.TryParse(value, out newBuild))
                    {
                        this.ManifestVersion.Build = newBuild;
                    }
                }
            }
        }

        #endregion

        #region Prerequisite/Category/Language/Description/PSRelevant/SelectionMode/InstallMode

        /// <summary>
        /// Its mere presence marks the package as a prerequisite, as IsPrerequisite shows.
        /// </summary>
        [XmlElement("Prerequisite")]
        public Prerequisite Prerequisite { get; set; }
        [XmlIgnore]
        public bool IsPrerequisite
        {
            get { return Prerequisite != null; }
        }
        [XmlElement("Category")]
        public string Category { get; set; }
        [XmlElement("Description")]
        public Description Description { get; set; }
        [XmlElement("DescriptionWithTranslations")]
        public TranslatableElement DescriptionWithTranslations { get; set; }
        [XmlElement("IsProgrammingSystemRelevant")]
        public string IsProgrammingSystemRelevant { get; set; }
        [XmlElement("ArtifactDescriptions")]
        public ArtifactDescriptions ArtifactDescriptions { get; set; }
        [XmlElement("InstallMode")]
        public InstallMode InstallMode { get; set; }
        [XmlElement("SelectionMode")]
        public SelectionMode SelectionMode { get; set; }

        #endregion

        #region Requirements

        /// <summary>
        /// Serialized as a Requirements wrapper element with one Requires child per entry.
        /// </summary>
        [XmlArray("Requirements")]
        [XmlArrayItem("Requires")]
        public Requirements Requirements { get; set; }

        #endregion

        #region ClassPath

        /// <summary>
        /// Written as a ClassPathes wrapper with one ClassPath child per path.
        /// </summary>
        [XmlArray("ClassPathes")]
        [XmlArrayItem("ClassPath")]
        public ClassPathes ClassPathes { get; set; }

        #endregion

        #region LanguagePackages

        [XmlElement("LocalOfferId")]
        public string LocalOfferId { get; set; }

        #endregion

        //SMGen
        #region Translations and Tag
        [XmlElement("Translations")]
        public Translations Translations { get; set; }

        /// <summary>
        /// Installation items and MSI codes exclude each other: Validate rejects a non-empty list
        /// together with a ProductCode or UpgradeCode.
        /// </summary>
        [XmlArray("InstallationItems")]
        [XmlArrayItem("InstallationItem")]
        public InstallationItems InstallationItems { get; set; }
        [XmlElement("ProductCode")]
        public string ProductCode { get; set; }
        [XmlElement("PackageCode")]
        public string PackageCode { get; set; }
        [XmlElement("UpgradeCode")]
        public string UpgradeCode { get; set; }
        [XmlElement("MsiVersionString")]
        public string MsiVersionString { get; set; }
        [XmlElement("InstallerParameter")]
        public string InstallerParameter { get; set; }
        [XmlElement("CopyPasteTarget")]
        public string CopyPasteTarget { get; set; }
        #endregion

        #region For Wix

        /// <summary>
        /// Each License entry must name a product, product version, feature and feature version, as
        /// RequiredLicense.Validate checks.
        /// </summary>
        [XmlArray("RequiredLicenses")]
        [XmlArrayItem("License")]
        public RequiredLicenses RequiredLicenses { get; set; }

        /// <summary>
        /// Sizes grouped by language, usually built through DiscSpaces.Add so that each language
        /// appears once.
        /// </summary>
        [XmlArray("RequiredDiscSpace")]
        [XmlArrayItem("DiscSpace")]
        public DiscSpaces RequiredDiscSpace { get; set; }

        #endregion

        #region For Wix  xml  ,SecoFile

        /// <summary>
        /// Its file path is the source of Label.
        /// </summary>
        [XmlElement("SecoFile")]
        public SecoFile SecoFile { get; set; }
        #endregion


        //v18
        #region v18
        [XmlElement("Architecture")]
        public string Architecture { get; set; }

        /// <summary>
        /// These booleans stay false when their elements are absent from the XML.
        /// </summary>
        [XmlElement("IsDotNet35Required")]
        public bool IsDotNet35Required { get; set; }

        [XmlElement("SkipComponentOnFullUninstallation")]
        public bool SkipComponentOnFullUninstallation { get; set; }

        /// <summary>
        /// Written as ContainedComponent elements inside a ContainedComponents wrapper.
        /// </summary>
        [XmlArray("ContainedComponents")]
        [XmlArrayItem("ContainedComponent")]
        public SecoPackages ContainedComponents { get; set; }

        [XmlElement("IsCopyPasteOperation")]
        public bool IsCopyPasteOperation { get; set; }

        [XmlElement("ExcludeFromRepairOperation")]
        public bool ExcludeFromRepairOperation { get; set; }

        [XmlElement("IsLanguageFeatureModificationSupported")]
        public bool IsLanguageFeatureModificationSupported { get; set; }

        [XmlElement("SupportedFeatureModificationLanguages")]
        public string SupportedFeatureModificationLanguages { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// These defaults hold whenever the matching element or attribute is missing from
        /// deserialized XML.
        /// </summary>
        public SecoPackage()
        {
            SelectionMode = SelectionMode.Selectable;

            InstallMode = InstallMode.Unlimited;

            Reference = 4;
        }

        #endregion

        #region check plausibility

        /// <summary>
        /// Throws a plain Exception with a path-like message on the first broken rule; nothing is
        /// collected, so each call reports at most one problem. Name, Vendor, both version parts
        /// and Description are required, and optional parts are checked only when present.
        /// </summary>
        public void Validate()
        {
            if (string.IsNullOrEmpty(this.Name))
            {
                throw new Exception("SecoPackage/Name must not be null or emtpy");
            }
            if (string.IsNullOrEmpty(this.Vendor))
            {
                throw new Exception("SecoPackage/Vendor must not be null or emtpy");
            }
            // ManifestVersion is null only if neither Version nor Build parsed, which is why this
            // message names both.
            if (this.ManifestVersion == null)
            {
                throw new Exception("SecoPackage/Version and SecoPackage/Build must not be null or emtpy");
            }
            if (null == this.ManifestVersion.Version)
            {
                throw new Exception("SecoPackage/Version must not be null or emtpy");
            }
            if(null == this.ManifestVersion.Build)
            {
                throw new Exception("SecoPackage/Build must not be null or emtpy");
            }
            if (Description == null)
            {
                throw new Exception("SecoPackage/Description must not be null or emtpy");
            }

            if(IsPrerequisite)
            {
                Prerequisite.Validate();
            }

            Description.Validate();

            if (ArtifactDescriptions != null)
            {
                ArtifactDescriptions.Validate();
            }

            if (Requirements != null)
            {
                Requirements.Validate();
            }

            if (ClassPathes != null)
            {
                foreach (ClassPath classPath in ClassPathes)
                {
                    classPath.Validate();
                }
            }

            if (Translations != null)
            {
                Translations.Validate();
            }

            // Example: two InstallationItems plus a ProductCode fail here, before the items
            // themselves are checked.
            if (InstallationItems != null && InstallationItems.Count > 0)
            {
                if (!string.IsNullOrEmpty(ProductCode) || !string.IsNullOrEmpty(UpgradeCode))
                {
                    throw new Exception("If InstallationItems are used ProductCode and UpgradeCode must be null");
                }
                foreach (InstallationItem item in InstallationItems)
                {
                    item.Validate();
                }
            }
            if (RequiredLicenses != null)
            {
                foreach (RequiredLicense license in RequiredLicenses)
                {
                    license.Validate();
                }
            }

            // Guid.Parse throws FormatException for a code that is not a GUID. The parsed value is
            // discarded, so this is purely a format check. PackageCode gets no such check.
            if (!string.IsNullOrEmpty(ProductCode))
            {
                Guid.Parse(ProductCode);
            }

            if (!string.IsNullOrEmpty(UpgradeCode))
            {
                Guid.Parse(UpgradeCode);
            }

            // Each DiscSpace needs a language and at least one location with a size above zero.
            if (RequiredDiscSpace != null && RequiredDiscSpace.Count > 0)
            {
                foreach (DiscSpace space in RequiredDiscSpace)
                {
                    space.Validate();
                }
            }
        }
        #endregion

        #region static Functions
        /// <summary>
        /// Created on first access by the property below and then shared by all the static read and
        /// write helpers.
        /// </summary>
        private static XmlSerializer _XmlSerializer { get; set; }

        private static XmlSerializer XmlSerializer
        {
            get 
            {
                if (_XmlSerializer == null)
                {
                    _XmlSerializer = new XmlSerializer(typeof(SecoPackage));
                }
                return _XmlSerializer;
            }
        }

        /// <summary>
        /// Reads an SMGen manifest from a string representation
        /// </summary>
        /// <param name="FileContent">String representation</param>
        /// <returns></returns>
        public static SecoPackage ReadManifestFromString(String FileContent)
        {
            // Deserialize reports malformed XML as InvalidOperationException, which reaches the
            // caller because nothing is caught here, unlike GenericSerializer.
            StringReader FileReader = new StringReader(FileContent);
            SecoPackage manifest = (SecoPackage)XmlSerializer.Deserialize(FileReader);
            FileReader.Close();
            return manifest;
        }

        /// <summary>
        /// Writes the SMGen manifest to a XML sting
        /// </summary>
        /// <param name="FileContent">Out: String representation of the output xml</param>
        /// <param name="Manifest">SMGen manifest</param>
        public static void WriteManifestToString(out String FileContent, SecoPackage Manifest)
        {
            XmlWriterSettings WriterSettings = new XmlWriterSettings();
            StringWriter stringWriter;
            XmlWriter xmlTextWriter;
            XmlSerializerNamespaces ns;

            // UTF-16 without byte order mark. Because the declaration is omitted, no encoding name
            // appears in the resulting text.
            WriterSettings.Encoding = new UnicodeEncoding(false, false);
            WriterSettings.Indent = true;
            WriterSettings.OmitXmlDeclaration = true;


            stringWriter = new StringWriter();

            xmlTextWriter = XmlWriter.Create(stringWriter, WriterSettings);

            ns = new XmlSerializerNamespaces();
            // Passing only an empty prefix and namespace keeps the serializer from adding xsi and
            // xsd namespace declarations to the root element.
            ns.Add("", "");

            XmlSerializer.Serialize(xmlTextWriter, Manifest, ns);

            stringWriter.Close();
            FileContent = stringWriter.ToString();
        }

        /// <summary>
        /// Convenience overload that returns the string instead of filling an out parameter.
        /// </summary>
        public static String WriteManifestToString(SecoPackage Manifest)
        {
            String FileContent;

            WriteManifestToString(out FileContent, Manifest);

            return FileContent;
        }

        /// <summary>
        /// Uses the serializer's default settings, so unlike WriteManifestToString the document
        /// keeps the XML declaration and the xsi and xsd namespaces.
        /// </summary>
        public static XmlDocument ConvertManifestToXmlDocument(SecoPackage Manifest)
        {
            XmlDocument Document = new XmlDocument();
            MemoryStream MemStream = new MemoryStream();

            XmlSerializer.Serialize(MemStream, Manifest);
            // Serializing leaves the stream position at the end. Without rewinding, Load would
            // find no content.
            MemStream.Seek(0, SeekOrigin.Begin);
            Document.Load(MemStream);
            MemStream.Close();

            return Document;
        }

       public static SecoPackage ReadManifestFromFile(String FilePath)
        {
            // FileMode.Open throws FileNotFoundException for a missing file, and read or parse
            // errors propagate to the caller.
            System.IO.FileStream FStream = new System.IO.FileStream(FilePath, FileMode.Open, FileAccess.Read);
            SecoPackage manifest = (SecoPackage)XmlSerializer.Deserialize(FStream);
            FStream.Close();
            return manifest;
        }

        public static void WriteManifestToFile(String FilePath, SecoPackage Manifest)
        {
            // FileMode.Create replaces the content of an existing file.
            System.IO.FileStream FStream = new System.IO.FileStream(FilePath, FileMode.Create, FileAccess.Write);
            // Uses default serializer settings, so unlike WriteManifestToString the file gets an
            // XML declaration and the standard namespaces.
            XmlSerializer.Serialize(FStream, Manifest);
            FStream.Close();
        }

        #endregion
    }

    #endregion

    #region Sub Structures

    #region Prerequisite

    public class Prerequisite
    {
        public Prerequisite()
        {
           
        }

        [XmlAttribute("Permanent")]
        public bool Permanent { get; set; }

        [XmlAttribute("Sequence")]
        public int Sequence { get; set; }

        public void Validate()
        {
        }
    }

    #endregion

    /// <summary>
    /// Disc space needed for one language, as a list of sizes per location type. Add and the
    /// operators merge a size into an existing entry of the same location type instead of adding a
    /// second one.
    /// </summary>
    public class DiscSpace
    {
        [XmlAttribute("Language")]
        public string Language { get; set; }
        [XmlElement("Location")]
        public List<DiscSpaceLocation> Locations { get; set; }

        public DiscSpace()
        {
            // Starting with an empty list lets Add, Clone and the operators use Locations without
            // null checks.
            Locations = new List<DiscSpaceLocation>();
        }

        /// <summary>
        /// Deep copy: each location is cloned, so changes made to the copy, as the operators make
        /// them, leave this instance untouched.
        /// </summary>
        public DiscSpace Clone()
        {
            DiscSpace clonedSpace = new DiscSpace();
            clonedSpace.Language = this.Language;

            foreach(DiscSpaceLocation location in Locations)
            {
                clonedSpace.Locations.Add(location.Clone());
            }

            return clonedSpace;
        }

        public void Validate()
        {
            if (string.IsNullOrEmpty(Language))
            {
                throw new Exception("DiscSpace must contain a Language");
            }
            if (Locations.Count == 0)
            {
                throw new Exception("DiscSpace must contain at least one DiscSpaceLocation");
            }
            foreach(DiscSpaceLocation location in Locations)
            {
                location.Validate();
            }
        }

        /// <summary>
        /// Example: Add(X, 100) followed by Add(X, 50) leaves one X location of 150. No check for a
        /// positive size is made here.
        /// </summary>
        public void Add(DiscSpaceLocationType LocationType, long Size)
        {
            DiscSpaceLocation foundLocation = null;
            foreach (DiscSpaceLocation location in Locations)
            {
                if (location.Location == LocationType)
                {
                    foundLocation = location;
                    break;
                }
            }
            if (foundLocation == null)
            {
                //Location not found. Create new Location
                foundLocation = new DiscSpaceLocation();
                foundLocation.Location = LocationType;
                foundLocation.Size = Size;
                Locations.Add(foundLocation);
            }
            else
            {
                //Location found. Update Size.
                foundLocation.Size += Size;
            }
        }

        /// <summary>
        /// Per-location sum that keeps c1's language and leaves both operands unchanged. Example:
        /// c1 {A:100} plus c2 {A:50, B:20} gives {A:150, B:20}.
        /// </summary>
        public static DiscSpace operator+ (DiscSpace c1, DiscSpace c2)
        {
            DiscSpace result = c1.Clone();

            foreach (DiscSpaceLocation c2Location in c2.Locations)
            {
                bool enlisted = false;
                foreach (DiscSpaceLocation resultLocation in result.Locations)
                {
                    if (resultLocation.Location == c2Location.Location)
                    {
                        // Member does already exist. Update the size
                        resultLocation.Size += c2Location.Size;
                        enlisted = true;
                        break;
                    }
                }
                if (!enlisted)
                {
                    // Member has generally not been added yet
                    DiscSpaceLocation newMember = new DiscSpaceLocation();
                    newMember.Location = c2Location.Location;
                    newMember.Size = c2Location.Size;
                    result.Locations.Add(newMember);
                }
            }

            return result;
        }

        /// <summary>
        /// Per-location difference in which a location found only in c2 enters with a negated size.
        /// Example: c1 {A:100} minus c2 {A:30, B:20} gives {A:70, B:-20}; any size of zero or below
        /// then fails DiscSpaceLocation.Validate.
        /// </summary>
        public static DiscSpace operator- (DiscSpace c1, DiscSpace c2)
        {
            DiscSpace result = c1.Clone();

            foreach (DiscSpaceLocation c2Location in c2.Locations)
            {
                bool enlisted = false;
                foreach (DiscSpaceLocation resultLocation in result.Locations)
                {
                    if (resultLocation.Location == c2Location.Location)
                    {
                        // Member does already exist. Update the size
                        resultLocation.Size -= c2Location.Size;
                        enlisted = true;
                        break;
                    }
                }
                if (!enlisted)
                {
                    // Member has generally not been added yet
                    DiscSpaceLocation newMember = new DiscSpaceLocation();
                    newMember.Location = c2Location.Location;
                    newMember.Size = -c2Location.Size;
                    result.Locations.Add(newMember);
                }
            }

            return result;
        }
    }

    public class DiscSpaceLocation
    {
        [XmlAttribute("Location")]
        public DiscSpaceLocationType Location { get; set; }
        [XmlAttribute("Size")]
        public long Size { get; set; }

        public DiscSpaceLocation Clone()
        {
            DiscSpaceLocation loc = new DiscSpaceLocation();
            loc.Location = this.Location;
            loc.Size = this.Size;
            return loc;
        }

        public void Validate()
        {
            // Zero is rejected as well as negative sizes, so results from the minus operator can
            // fail here.
            if (Size <= 0)
            {
                throw new Exception("Size of DiscSpaceLocation must be greater 0");
            }
        }
    }

    /// <summary>
    /// Groups requirements by language. Add finds or creates the DiscSpace for a language and
    /// merges the size into its location.
    /// </summary>
    public class DiscSpaces : List<DiscSpace>
    {
        public void Add(string Language, DiscSpaceLocationType LocationType, long Size)
        {
            // Sizes of zero or below are dropped silently, so entries built only through this
            // method keep positive sizes.
            if (Size <= 0)
                return;

            DiscSpace foundSpace = null;
            foreach (DiscSpace space in this)
            {
                if (space.Language == Language)
                {
                    foundSpace = space;
                    break;
                }
            }
            if (foundSpace == null)
            {
                //Language not found. Create new Language
                foundSpace = new DiscSpace();
                foundSpace.Language = Language;
                // With a single argument this call resolves to the base List Add, not to this
                // three-argument overload.
                this.Add(foundSpace);
            }
            foundSpace.Add(LocationType, Size);
        }
    }

    /// <summary>
    /// One artifact to install, written entirely as attributes of an InstallationItem element.
    /// </summary>
    [DebuggerDisplay("{DisplayName},{LocalPath}")]
    public class InstallationItem
    {
        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [XmlAttribute("ArtifactType")]
        public ArtifactType ArtifactType { get; set; }

        [XmlAttribute("UniqueId")]
        public string UniqueId { get; set; }

        [XmlAttribute("Revision")]
        public string Revision { get; set; }

        [XmlAttribute("LocalPath")]
        public string LocalPath { get; set; }

        [XmlAttribute("IsDeviceTemplate")]
        public bool IsDeviceTemplate { get; set; }

        [XmlIgnore]
        public bool IsSoftwareArtifact { get { return GetIsSoftwareArtifact(); } }

        /// <summary>
        /// Every member is a string, an enum or a bool, so this member-wise copy does not share
        /// mutable state with the source.
        /// </summary>
        public InstallationItem Clone()
        {
            InstallationItem item = new InstallationItem()
            {
                ArtifactType = this.ArtifactType,
                DisplayName = this.DisplayName,
                LocalPath = this.LocalPath,
                UniqueId = this.UniqueId,
                Revision = this.Revision,
                IsDeviceTemplate = this.IsDeviceTemplate
            };

            return item;
        }

        /// <summary>
        /// DisplayName, UniqueId and LocalPath are always required, and ArtifactType must not be
        /// Unknown. Revision is required only for OnlineHelpFile items.
        /// </summary>
        public void Validate()
        {
            if(string.IsNullOrEmpty(DisplayName))
            {
                throw new Exception("InstallationItem/DisplayName must not be null or emtpy");
            }
            if(string.IsNullOrEmpty(UniqueId))
            {
                throw new Exception("InstallationItem/UniqueId must not be null or emtpy");
            }
            if(string.IsNullOrEmpty(LocalPath))
            {
                throw new Exception("InstallationItem/LocalPath must not be null or emtpy");
            }
            if(ArtifactType == ArtifactType.Unknown)
            {
                throw new Exception("InstallationItem/ArtifactType must not be emtpy");
            }
            if (string.IsNullOrEmpty(Revision) && ArtifactType == ArtifactType.OnlineHelpFile)
            {
                throw new Exception("InstallationItem/Revision must not be null or emtpy for OnlineHelpFiles");
            }
        }

        /// <summary>
        /// Exactly four artifact types count as software artifacts. Every other type, including
        /// Unknown, gives false.
        /// </summary>
        private bool GetIsSoftwareArtifact()
        {
            //SMGen: public documents are software artifacts too
            if (ArtifactType == ArtifactType.OnlineHelpFile 
                || ArtifactType == ArtifactType.ProjectTemplate
                || ArtifactType == ArtifactType.Example
                || ArtifactType == ArtifactType.PublicDocument)
                return true;
            return false;
        }
    }

    public class InstallationItems : List<InstallationItem>
    {
    }
    #endregion
}
