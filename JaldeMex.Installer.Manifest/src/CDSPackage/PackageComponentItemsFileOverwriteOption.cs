namespace JaldeMex.Installer.Manifest.CDSPackage {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum PackageComponentItemsFileOverwriteOption {
        
        Yes,
        
        No,
        
        TargetVersionSmaller,
        
        TargetVersionEqual,
        
        TargetVersionGreater,
        
        TargetVersionSmallerOrEqual,
        
        TargetVersionGreaterOrEqual,
    }
}
