namespace JaldeMex.Installer.Manifest.SecoPackage
{
    public enum ArtifactType
    {
        Unknown,
        Library,
        DeviceDescription,
        TemplateLib,
        Firmware,
        OnlineHelpFile,
        ProjectTemplate,
        Example,
        PublicDocument,
        EdesignRuleAssembly,
        EdesignModuleDescription,
        SmartTemplatePlugin,
        SmartTemplateCommon,
        SmartTemplateModule,
        CopyPasteFile,
    }
}
