namespace JaldeMex.Installer.Manifest.CDSPackage {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum where {
        
        First,
        
        Last,
        
        Before,
        
        After,
    }
}
