namespace JaldeMex.RepositoryService.Client.WcfService {
    using System.Runtime.Serialization;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WcfRepositoryActionResult", Namespace="http://schemas.datacontract.org/2004/07/JaldeMex.RepositoryService.Wcf")]
    public enum WcfRepositoryActionResult : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Success = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failed = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotFound = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SkippedBecauseExistingItemIsBetter = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SkippedBecauseItemNotInScope = 5,
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WcfResult", Namespace="http://schemas.datacontract.org/2004/07/JaldeMex.RepositoryService.Wcf")]
    [System.SerializableAttribute()]
    public partial class WcfResult : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeviceID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DisplayName { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ExceptionMessage { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public JaldeMex.RepositoryService.Client.WcfService.WcfRepositoryActionResult RepositoryActionResult { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WcfService.IWcfRepositoryService")]
    public interface IWcfRepositoryService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/GetData", ReplyAction="http://tempuri.org/IWcfRepositoryService/GetDataResponse")]
        string GetData(int value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/InstallLibrary", ReplyAction="http://tempuri.org/IWcfRepositoryService/InstallLibraryResponse")]
        JaldeMex.RepositoryService.Client.WcfService.WcfResult InstallLibrary(string filePath, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/UninstallLibrary", ReplyAction="http://tempuri.org/IWcfRepositoryService/UninstallLibraryResponse")]
        JaldeMex.RepositoryService.Client.WcfService.WcfResult UninstallLibrary(string libraryId, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/IsLibraryInstalled", ReplyAction="http://tempuri.org/IWcfRepositoryService/IsLibraryInstalledResponse")]
        bool IsLibraryInstalled(string libraryId, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/InstallDeviceDescription", ReplyAction="http://tempuri.org/IWcfRepositoryService/InstallDeviceDescriptionResponse")]
        JaldeMex.RepositoryService.Client.WcfService.WcfResult InstallDeviceDescription(string filePath, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/UninstallDeviceDescription", ReplyAction="http://tempuri.org/IWcfRepositoryService/UninstallDeviceDescriptionResponse")]
        JaldeMex.RepositoryService.Client.WcfService.WcfResult UninstallDeviceDescription(string deviceId, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/IsDeviceDescriptionInstalled", ReplyAction="http://tempuri.org/IWcfRepositoryService/IsDeviceDescriptionInstalledResponse")]
        bool IsDeviceDescriptionInstalled(string deviceId, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/InstallEdesignRuleAssembly", ReplyAction="http://tempuri.org/IWcfRepositoryService/InstallEdesignRuleAssemblyResponse")]
        JaldeMex.RepositoryService.Client.WcfService.WcfResult InstallEdesignRuleAssembly(string filePath, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/UninstallEdesignRuleAssembly", ReplyAction="http://tempuri.org/IWcfRepositoryService/UninstallEdesignRuleAssemblyResponse")]
        JaldeMex.RepositoryService.Client.WcfService.WcfResult UninstallEdesignRuleAssembly(string displayName, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/IsEdesignRuleAssemblyInstalled", ReplyAction="http://tempuri.org/IWcfRepositoryService/IsEdesignRuleAssemblyInstalledResponse")]
        bool IsEdesignRuleAssemblyInstalled(string displayName, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/InstallEdesignModuleDescription", ReplyAction="http://tempuri.org/IWcfRepositoryService/InstallEdesignModuleDescriptionResponse")]
        JaldeMex.RepositoryService.Client.WcfService.WcfResult InstallEdesignModuleDescription(string filePath, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/UninstallEdesignModuleDescription", ReplyAction="http://tempuri.org/IWcfRepositoryService/UninstallEdesignModuleDescriptionResponse")]
        JaldeMex.RepositoryService.Client.WcfService.WcfResult UninstallEdesignModuleDescription(string displayName, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/IsEdesignModuleDescriptionInstalled", ReplyAction="http://tempuri.org/IWcfRepositoryService/IsEdesignModuleDescriptionInstalledResponse")]
        bool IsEdesignModuleDescriptionInstalled(string displayName, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/InstallSmartTemplateModule", ReplyAction="http://tempuri.org/IWcfRepositoryService/InstallSmartTemplateModuleResponse")]
        JaldeMex.RepositoryService.Client.WcfService.WcfResult InstallSmartTemplateModule(string filePath, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/InstallSmartTemplatePlugin", ReplyAction="http://tempuri.org/IWcfRepositoryService/InstallSmartTemplatePluginResponse")]
        JaldeMex.RepositoryService.Client.WcfService.WcfResult InstallSmartTemplatePlugin(string filePath, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/InstallSmartTemplateCommon", ReplyAction="http://tempuri.org/IWcfRepositoryService/InstallSmartTemplateCommonResponse")]
        JaldeMex.RepositoryService.Client.WcfService.WcfResult InstallSmartTemplateCommon(string filePath, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/UninstallSmartTemplateModule", ReplyAction="http://tempuri.org/IWcfRepositoryService/UninstallSmartTemplateModuleResponse")]
        JaldeMex.RepositoryService.Client.WcfService.WcfResult UninstallSmartTemplateModule(string displayName, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/UninstallSmartTemplatePlugin", ReplyAction="http://tempuri.org/IWcfRepositoryService/UninstallSmartTemplatePluginResponse")]
        JaldeMex.RepositoryService.Client.WcfService.WcfResult UninstallSmartTemplatePlugin(string displayName, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/UninstallSmartTemplateCommon", ReplyAction="http://tempuri.org/IWcfRepositoryService/UninstallSmartTemplateCommonResponse")]
        JaldeMex.RepositoryService.Client.WcfService.WcfResult UninstallSmartTemplateCommon(string displayName, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/IsSmartTemplateModuleInstalled", ReplyAction="http://tempuri.org/IWcfRepositoryService/IsSmartTemplateModuleInstalledResponse")]
        bool IsSmartTemplateModuleInstalled(string displayName, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/IsSmartTemplatePluginInstalled", ReplyAction="http://tempuri.org/IWcfRepositoryService/IsSmartTemplatePluginInstalledResponse")]
        bool IsSmartTemplatePluginInstalled(string displayName, string targetRepositoryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfRepositoryService/IsSmartTemplateCommonInstalled", ReplyAction="http://tempuri.org/IWcfRepositoryService/IsSmartTemplateCommonInstalledResponse")]
        bool IsSmartTemplateCommonInstalled(string displayName, string targetRepositoryPath);
    }
}
