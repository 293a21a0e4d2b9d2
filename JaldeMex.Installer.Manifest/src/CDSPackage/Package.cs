#pragma warning disable 1591

namespace JaldeMex.Installer.Manifest.CDSPackage
{
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Linq;
    using System.Xml;
    using System.Xml.Schema;
    using System.Text.RegularExpressions;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Package {
        
        private PackageString[] stringsField;
        
        private PackageGeneral generalField;
        
        private PackageTargetDirectoryDefinition[] targetDirectoryDefinitionsField;
        
        private PackageComponent[] componentsField;
        
        private PackageReferences[] referencesField;
        
        static XmlSerializer m_xmlSerializer = new XmlSerializer(typeof(Package));

        private static XmlSerializer XmlSerializer
        {
            get { return m_xmlSerializer; }
        }

        public static Package ReadManifestFromString(string FileContent)
        {
            var settings = new XmlReaderSettings();
            settings.Schemas.Add(string.Empty, XmlReader.Create(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(string.Join(".", typeof(Package).Namespace, "PackageManifest.xsd"))));           
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationEventHandler += delegate (object sender, ValidationEventArgs e) 
            {
                if (e.Severity == XmlSeverityType.Error)
                {
                    throw e.Exception;
                }
            };
            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(FileContent), settings))
            {
                var package = (Package)XmlSerializer.Deserialize(reader);
                
                // resolve neutral texts
                package.General.NameNeutral = package.ResolveStringReference(package.General.Name);
                package.General.VendorNeutral = package.ResolveStringReference(package.General.Vendor);
                package.General.CopyrightNeutral = package.ResolveStringReference(package.General.Copyright);
                package.General.DescriptionNeutral = package.ResolveStringReference(package.General.Description);
                package.General.LicenseAgreementNeutral = package.ResolveStringReference(package.General.LicenseAgreement);
                package.General.HTMLNeutral = package.ResolveStringReference(package.General.HTML);
                package.General.ReadMeNeutral = package.ResolveStringReference(package.General.ReadMe);
                return package;
            }
        }        
        
        public static void WriteManifestToString(out string FileContent, Package Manifest)
        {
          XmlWriterSettings settings = new XmlWriterSettings();
          settings.Encoding = new System.Text.UnicodeEncoding(false, false);
          settings.Indent = true;
          settings.OmitXmlDeclaration = true;
          System.IO.StringWriter stringWriter = new System.IO.StringWriter();
          XmlWriter writer = XmlWriter.Create(stringWriter, settings);
          XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
          namespaces.Add("", "");
          XmlSerializer.Serialize(writer, Manifest, namespaces);
          stringWriter.Close();
          FileContent = stringWriter.ToString();
        }

        public string ResolveStringReference(string value, string culture = null)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return Regex.Replace(value, @"\$([a-zA-Z0-9_]*)", m =>
             {
                 var str = Strings.FirstOrDefault(item => string.Compare(item.Id, m.Groups[1].Value, true) == 0);
                 if (str != null)
                 {
                     if (str.Localized != null)
                     {
                         var localized = str.Localized.FirstOrDefault(item => string.Compare(item.Culture, culture, true) == 0);
                         if (localized != null) return localized.Value;
                     }
                     return str.Neutral;
                 }
                 else
                     return m.Value;
             });
        }

        public string ResolveTargetDirectoryReference(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return Regex.Replace(value, @"\$([0-9]+)", m =>
             {
                 if (TargetDirectoryDefinitions != null)
                 {
                     var td = TargetDirectoryDefinitions.FirstOrDefault(item => item.Id == Convert.ToInt32(m.Groups[1].Value));
                     if (td != null) return td.DefaultValue;
                 }
                 return m.Value;
             });
        }

        public void Validate()
        {
            if (Components.Length != 1)
            {
                if (Components.Length == 2 && Components.Count(c => c.General.Name.Contains("License")) == 0 || Components.Length > 2)
                {
                    throw new Exception("Currently supported CODESYS packages must contain exactly one component.");
                }
            }

            foreach (var item in Components.First().Items.InstallableItems.OfType<PackageComponentItemsAddMenuCommand>())
            {
                if (!((item.InsertionPath != null) ^ (item.InsertionPath2 != null)))
                {
                    throw new Exception("The elements InsertionPath and InsertionPath2 are mutually exclusive. Exactly one of the two must be specified.");
                }

                if (item.InsertionPath2 != null)
                {
                    foreach (var subItem in item.InsertionPath2)
                    {
                        if (subItem.InsertionPosition.Where == where.Before || subItem.InsertionPosition.Where == where.After)
                        {
                            if (!(!string.IsNullOrEmpty(subItem.InsertionPosition.Command) ^ !string.IsNullOrEmpty(subItem.InsertionPosition.PopupName)))
                            {
                                throw new Exception("Exactly one the elements Command or PopupName must be present if the Where element is set to one of the values Before or After");
                            }
                        }
                    }
                }

                if (item.InsertionPosition.Where == where.Before || item.InsertionPosition.Where == where.After)
                {
                    if (string.IsNullOrEmpty(item.InsertionPosition.Command))
                    {
                        throw new Exception("The element Command must be present if the Where element is set to one of the values Before or After");
                    }
                }
            }

            foreach (var item in Components.First().Items.InstallableItems.OfType<PackageComponentItemsAddToolbarCommand>())
            {
                if (item.InsertionPosition.Where == where.Before || item.InsertionPosition.Where == where.After)
                {
                    if (string.IsNullOrEmpty(item.InsertionPosition.Command))
                    {
                        throw new Exception("The element Command must be present if the Where element is set to one of the values Before or After");
                    }
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("String", IsNullable=false)]
        public PackageString[] Strings {
            get {
                return this.stringsField;
            }
            set {
                this.stringsField = value;
            }
        }
        
        /// <remarks/>
        public PackageGeneral General {
            get {
                return this.generalField;
            }
            set {
                this.generalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("TargetDirectoryDefinition", IsNullable=false)]
        public PackageTargetDirectoryDefinition[] TargetDirectoryDefinitions {
            get {
                return this.targetDirectoryDefinitionsField;
            }
            set {
                this.targetDirectoryDefinitionsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Component", IsNullable=false)]
        public PackageComponent[] Components {
            get {
                return this.componentsField;
            }
            set {
                this.componentsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ReferencedPackage", IsNullable=true)]
        public PackageReferences[] PackageReferences {
            get {
                return this.referencesField;
            }
            set {
                this.referencesField = value;
            }
        }
    }

    /// <remarks/>
    [DebuggerDisplay("{Name}, {UniqueId}")]    
    public abstract class PackageComponentItem
    {
        string m_uniqueId;

        [XmlIgnore]
        public abstract string Name { get; }

        [XmlIgnore]
        public string TypeName
        {
            get { return GetType().Name.Replace("PackageComponentItems", string.Empty); }
        }

        [XmlIgnore]        
        public string UniqueId
        {
            get
            {
                if (!string.IsNullOrEmpty(m_uniqueId)) return m_uniqueId;
                return Name;
            }
            set
            {
                m_uniqueId = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PackageComponentItems {
        
        private object[] itemsField;
        
        private ItemsChoiceType[] itemsElementNameField;

        public System.Collections.Generic.IEnumerable<PackageComponentItem> InstallableItems
        {
            get
            {
                return this.Items.OfType<PackageComponentItem>();
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AddMenuCommand", typeof(PackageComponentItemsAddMenuCommand))]
        [System.Xml.Serialization.XmlElementAttribute("AddToolbarCommand", typeof(PackageComponentItemsAddToolbarCommand))]
        [System.Xml.Serialization.XmlElementAttribute("Library", typeof(PackageComponentItemsLibrary))]
        [System.Xml.Serialization.XmlElementAttribute("File", typeof(PackageComponentItemsFile))]
        [System.Xml.Serialization.XmlElementAttribute("Folder", typeof(PackageComponentItemsFolder))]
        [System.Xml.Serialization.XmlElementAttribute("OnlineHelpFile", typeof(PackageComponentItemsOnlineHelpFile))]
        [System.Xml.Serialization.XmlElementAttribute("OnlineHelpMerge", typeof(PackageComponentItemsOnlineHelpMerge))]
        [System.Xml.Serialization.XmlElementAttribute("ProfileChange", typeof(PackageComponentItemsProfileChange))]
        [System.Xml.Serialization.XmlElementAttribute("VendorDescription", typeof(PackageComponentItemsVendorDescription))]
        [System.Xml.Serialization.XmlElementAttribute("DeviceDescription", typeof(PackageComponentItemsDeviceDescription))]
        [System.Xml.Serialization.XmlElementAttribute("PlugIn", typeof(PackageComponentItemsPlugIn))]
        [System.Xml.Serialization.XmlElementAttribute("ExternalCall", typeof(PackageComponentItemsExternalCall))]
        [System.Xml.Serialization.XmlElementAttribute("ToolbarConfiguration", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("AddView", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("MenuConfiguration", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("KeyboardConfiguration", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("Profile", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("InformationalProfile", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("LibraryProfile", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("AssignShortcut", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("PlugInResourceFile", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("InterfaceResourceFile", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("GACResourceFile", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("Option", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("VisualizationStyle", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("VisualizationExtensions", typeof(object))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElement("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnore]
        public ItemsChoiceType[] ItemsElementName {
            get {
                return this.itemsElementNameField;
            }
            set {
                this.itemsElementNameField = value;
            }
        }
    }

    /// <remarks/>
    public abstract class PackageComponentItemsCommand : PackageComponentItem
    {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PackageComponentItemsAddMenuCommand : PackageComponentItemsCommand
    {
        
        private string commandField;
        
        private string insertionPathField;
        
        private PackageComponentItemsAddMenuCommandPopup[] insertionPath2Field;
        
        private PackageComponentItemsAddMenuCommandInsertionPosition insertionPositionField;
        
        private string beginGroupField;
        
        private string annotationField;

        public override string Name
        {
            get
            {
                return string.Format("{0}: {1}", TypeName, Command);
            }
        }

        public bool BeginGroup2
        {
            get
            {
                return bool.Parse(BeginGroup.ToLower());
            }
        }

        public PackageComponentItemsAddMenuCommand()
        {
            this.beginGroupField = "false";
        }
        
        /// <remarks/>
        public string Command {
            get {
                return this.commandField;
            }
            set {
                this.commandField = value;
            }
        }
        
        /// <remarks/>
        public string InsertionPath {
            get {
                return this.insertionPathField;
            }
            set {
                this.insertionPathField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Popup", IsNullable=false)]
        public PackageComponentItemsAddMenuCommandPopup[] InsertionPath2 {
            get {
                return this.insertionPath2Field;
            }
            set {
                this.insertionPath2Field = value;
            }
        }
        
        /// <remarks/>
        public PackageComponentItemsAddMenuCommandInsertionPosition InsertionPosition {
            get {
                return this.insertionPositionField;
            }
            set {
                this.insertionPositionField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("false")]
        public string BeginGroup {
            get {
                return this.beginGroupField;
            }
            set {
                this.beginGroupField = value;
            }
        }
        
        /// <remarks/>
        public string Annotation {
            get {
                return this.annotationField;
            }
            set {
                this.annotationField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PackageComponentItemsAddToolbarCommand : PackageComponentItemsCommand
    {
        
        private string commandField;
        
        private string insertionPathField;
        
        private PackageComponentItemsAddToolbarCommandInsertionPosition insertionPositionField;
        
        private string beginGroupField;
        
        private string annotationField;

        public override string Name
        {
            get
            {
                return string.Format("{0}: {1}", TypeName, Command);
            }
        }

        public bool BeginGroup2
        {
            get
            {
                return bool.Parse(BeginGroup.ToLower());
            }
        }

        public PackageComponentItemsAddToolbarCommand()
        {
            this.beginGroupField = "false";
        }
        
        /// <remarks/>
        public string Command {
            get {
                return this.commandField;
            }
            set {
                this.commandField = value;
            }
        }
        
        /// <remarks/>
        public string InsertionPath {
            get {
                return this.insertionPathField;
            }
            set {
                this.insertionPathField = value;
            }
        }
        
        /// <remarks/>
        public PackageComponentItemsAddToolbarCommandInsertionPosition InsertionPosition {
            get {
                return this.insertionPositionField;
            }
            set {
                this.insertionPositionField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("false")]
        public string BeginGroup {
            get {
                return this.beginGroupField;
            }
            set {
                this.beginGroupField = value;
            }
        }
        
        /// <remarks/>
        public string Annotation {
            get {
                return this.annotationField;
            }
            set {
                this.annotationField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PackageComponentItemsExternalCall : PackageComponentItem
    {
        
        private ExternalCall installationField;
        
        private ExternalCall uninstallationField;
        
        private string annotationField;

        public override string Name
        {
            get
            {
                string name = string.Empty;
                if (Installation != null)
                {
                    name += string.Format("{0}: {1} {2}", "Installation", Installation.FileName, Installation.Arguments);
                }
                if (Uninstallation != null)
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        name += ", ";
                    }
                    name += string.Format("{0}: {1} {2}", "Uninstallation", Uninstallation.FileName, Uninstallation.Arguments);
                }
                return name;
            }
        }
        
        /// <remarks/>
        public ExternalCall Installation {
            get {
                return this.installationField;
            }
            set {
                this.installationField = value;
            }
        }
        
        /// <remarks/>
        public ExternalCall Uninstallation {
            get {
                return this.uninstallationField;
            }
            set {
                this.uninstallationField = value;
            }
        }
        
        /// <remarks/>
        public string Annotation {
            get {
                return this.annotationField;
            }
            set {
                this.annotationField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PackageComponentItemsFile : PackageComponentItem {
        
        private string targetFolderField;
        
        private string pathField;
        
        private string ignoreArchiveFolderField;
        
        private PackageComponentItemsFileOverwrite overwriteField;
        
        private string annotationField;
        
        private int idField;
        
        private bool idFieldSpecified;

        public override string Name
        {
            get
            {
                return string.Format("{0}: {1}", TypeName, System.IO.Path.Combine(TargetFolder, Path));
            }
        }

        public PackageComponentItemsFile()
        {
            this.ignoreArchiveFolderField = "false";
        }
        
        /// <remarks/>
        public string TargetFolder {
            get {
                return this.targetFolderField;
            }
            set {
                this.targetFolderField = value;
            }
        }
        
        /// <remarks/>
        public string Path {
            get {
                return this.pathField;
            }
            set {
                this.pathField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("false")]
        public string IgnoreArchiveFolder {
            get {
                return this.ignoreArchiveFolderField;
            }
            set {
                this.ignoreArchiveFolderField = value;
            }
        }
        
        /// <remarks/>
        public PackageComponentItemsFileOverwrite Overwrite {
            get {
                return this.overwriteField;
            }
            set {
                this.overwriteField = value;
            }
        }
        
        /// <remarks/>
        public string Annotation {
            get {
                return this.annotationField;
            }
            set {
                this.annotationField = value;
            }
        }
        
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdSpecified {
            get {
                return this.idFieldSpecified;
            }
            set {
                this.idFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PackageComponentItemsFolder : PackageComponentItem
    {
        private string targetFolderField;

        private string pathField;

        private string ignoreArchiveFolderField;

        private string annotationField;

        public override string Name
        {
            get
            {
                return string.Format("{0}: {1}", TypeName, System.IO.Path.Combine(TargetFolder, Path));
            }
        }

        public PackageComponentItemsFolder()
        {
            this.ignoreArchiveFolderField = "false";
        }

        /// <remarks/>
        public string TargetFolder
        {
            get
            {
                return this.targetFolderField;
            }
            set
            {
                this.targetFolderField = value;
            }
        }

        /// <remarks/>
        public string Path
        {
            get
            {
                return this.pathField;
            }
            set
            {
                this.pathField = value;
            }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValue("false")]
        public string IgnoreArchiveFolder
        {
            get
            {
                return this.ignoreArchiveFolderField;
            }
            set
            {
                this.ignoreArchiveFolderField = value;
            }
        }

        /// <remarks/>
        public string Annotation
        {
            get
            {
                return this.annotationField;
            }
            set
            {
                this.annotationField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PackageComponentItemsOnlineHelpFile : PackageComponentItem
    {
        private string cultureField;

        private string pathField;

        private string annotationField;

        public override string Name
        {
            get
            {
                return string.Format("{0}: {1}", TypeName, Path);
            }
        }

        /// <remarks/>
        public string Culture
        {
            get
            {
                return this.cultureField;
            }
            set
            {
                this.cultureField = value;
            }
        }

        /// <remarks/>
        public string Path
        {
            get
            {
                return this.pathField;
            }
            set
            {
                this.pathField = value;
            }
        }

        /// <remarks/>
        public string Annotation
        {
            get
            {
                return this.annotationField;
            }
            set
            {
                this.annotationField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PackageGeneral {
        
        private string idField;
        
        private string versionField;
        
        private string nameField;
        
        private string vendorField;
        
        private string copyrightField;
        
        private string descriptionField;
        
        private string iconField;
        
        private string hTMLField;
        
        private string licenseAgreementField;
        
        private string requiredInstallerVersionField;
        
        private string readMeField;
        
        private string annotationField;

        [XmlIgnore]
        public string NameNeutral { get; internal set; }

        [XmlIgnore]
        public string VendorNeutral { get; internal set; }

        [XmlIgnore]
        public string CopyrightNeutral { get; internal set; }

        [XmlIgnore]
        public string DescriptionNeutral { get; internal set; }

        [XmlIgnore]
        public string HTMLNeutral { get; internal set; }

        [XmlIgnore]
        public string LicenseAgreementNeutral { get; internal set; }

        [XmlIgnore]
        public string ReadMeNeutral { get; internal set; }

        /// <remarks/>
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public string Vendor {
            get {
                return this.vendorField;
            }
            set {
                this.vendorField = value;
            }
        }
        
        /// <remarks/>
        public string Copyright {
            get {
                return this.copyrightField;
            }
            set {
                this.copyrightField = value;
            }
        }
        
        /// <remarks/>
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        public string Icon {
            get {
                return this.iconField;
            }
            set {
                this.iconField = value;
            }
        }
        
        /// <remarks/>
        public string HTML {
            get {
                return this.hTMLField;
            }
            set {
                this.hTMLField = value;
            }
        }
        
        /// <remarks/>
        public string LicenseAgreement {
            get {
                return this.licenseAgreementField;
            }
            set {
                this.licenseAgreementField = value;
            }
        }
        
        /// <remarks/>
        public string RequiredInstallerVersion {
            get {
                return this.requiredInstallerVersionField;
            }
            set {
                this.requiredInstallerVersionField = value;
            }
        }
        
        /// <remarks/>
        public string ReadMe {
            get {
                return this.readMeField;
            }
            set {
                this.readMeField = value;
            }
        }
        
        /// <remarks/>
        public string Annotation {
            get {
                return this.annotationField;
            }
            set {
                this.annotationField = value;
            }
        }
    }
    
}
#pragma warning restore 1591
