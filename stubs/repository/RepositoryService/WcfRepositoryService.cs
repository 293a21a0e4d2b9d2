// Stand-in for the WCF side of the automation platform's repository service: the service contract whose client is
// 011's WcfService/Reference.cs (names, parameters and data contract namespace as there), served by the Repository.
using System.Runtime.Serialization;
using System.ServiceModel;
using Seco.Common.RemotingTypes;

namespace JaldeMex.RepositoryService.Wcf
{
    // The first six values equal those of RepositoryActionResult.
    [DataContract]
    public enum WcfRepositoryActionResult
    {
        [EnumMember] None = 0,
        [EnumMember] Success = 1,
        [EnumMember] Failed = 2,
        [EnumMember] NotFound = 3,
        [EnumMember] SkippedBecauseExistingItemIsBetter = 4,
        [EnumMember] SkippedBecauseItemNotInScope = 5
    }

    [DataContract]
    public class WcfResult
    {
        [DataMember] public string ExceptionMessage { get; set; }
        [DataMember] public string DeviceID { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public WcfRepositoryActionResult RepositoryActionResult { get; set; }
    }

    [ServiceContract]
    public interface IWcfRepositoryService
    {
        [OperationContract] WcfResult InstallLibrary(string filePath, string targetRepositoryPath);
        [OperationContract] WcfResult UninstallLibrary(string libraryId, string targetRepositoryPath);
        [OperationContract] bool IsLibraryInstalled(string libraryId, string targetRepositoryPath);
        [OperationContract] WcfResult InstallDeviceDescription(string filePath, string targetRepositoryPath);
        [OperationContract] WcfResult UninstallDeviceDescription(string deviceId, string targetRepositoryPath);
        [OperationContract] bool IsDeviceDescriptionInstalled(string deviceId, string targetRepositoryPath);
        [OperationContract] WcfResult InstallEdesignRuleAssembly(string filePath, string targetRepositoryPath);
        [OperationContract] WcfResult UninstallEdesignRuleAssembly(string displayName, string targetRepositoryPath);
        [OperationContract] bool IsEdesignRuleAssemblyInstalled(string displayName, string targetRepositoryPath);
        [OperationContract] WcfResult InstallEdesignModuleDescription(string filePath, string targetRepositoryPath);
        [OperationContract] WcfResult UninstallEdesignModuleDescription(string displayName, string targetRepositoryPath);
        [OperationContract] bool IsEdesignModuleDescriptionInstalled(string displayName, string targetRepositoryPath);
        [OperationContract] WcfResult InstallSmartTemplateModule(string filePath, string targetRepositoryPath);
        [OperationContract] WcfResult InstallSmartTemplatePlugin(string filePath, string targetRepositoryPath);
        [OperationContract] WcfResult InstallSmartTemplateCommon(string filePath, string targetRepositoryPath);
        [OperationContract] WcfResult UninstallSmartTemplateModule(string displayName, string targetRepositoryPath);
        [OperationContract] WcfResult UninstallSmartTemplatePlugin(string displayName, string targetRepositoryPath);
        [OperationContract] WcfResult UninstallSmartTemplateCommon(string displayName, string targetRepositoryPath);
        [OperationContract] bool IsSmartTemplateModuleInstalled(string displayName, string targetRepositoryPath);
        [OperationContract] bool IsSmartTemplatePluginInstalled(string displayName, string targetRepositoryPath);
        [OperationContract] bool IsSmartTemplateCommonInstalled(string displayName, string targetRepositoryPath);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal sealed class WcfRepositoryService : IWcfRepositoryService
    {
        private readonly Repository _repository;

        public WcfRepositoryService(Repository repository)
        {
            _repository = repository;
        }

        public WcfResult InstallLibrary(string filePath, string targetRepositoryPath) => ToWcfResult(_repository.InstallLibrary(filePath, targetRepositoryPath));
        public WcfResult UninstallLibrary(string libraryId, string targetRepositoryPath) => ToWcfResult(_repository.UninstallLibrary(libraryId, targetRepositoryPath));
        public bool IsLibraryInstalled(string libraryId, string targetRepositoryPath) => _repository.IsLibraryInstalled(libraryId, targetRepositoryPath);
        public WcfResult InstallDeviceDescription(string filePath, string targetRepositoryPath) => ToWcfResult(_repository.InstallDeviceDescription(filePath, targetRepositoryPath));
        public WcfResult UninstallDeviceDescription(string deviceId, string targetRepositoryPath) => ToWcfResult(_repository.UninstallDeviceDescription(deviceId, targetRepositoryPath));
        public bool IsDeviceDescriptionInstalled(string deviceId, string targetRepositoryPath) => _repository.IsDeviceDescriptionInstalled(deviceId, targetRepositoryPath);
        public WcfResult InstallEdesignRuleAssembly(string filePath, string targetRepositoryPath) => ToWcfResult(_repository.InstallEdesignRuleAssembly(filePath, targetRepositoryPath));
        public WcfResult UninstallEdesignRuleAssembly(string displayName, string targetRepositoryPath) => ToWcfResult(_repository.UninstallEdesignRuleAssembly(displayName, targetRepositoryPath));
        public bool IsEdesignRuleAssemblyInstalled(string displayName, string targetRepositoryPath) => _repository.IsEdesignRuleAssemblyInstalled(displayName, targetRepositoryPath);
        public WcfResult InstallEdesignModuleDescription(string filePath, string targetRepositoryPath) => ToWcfResult(_repository.InstallEdesignModuleDescription(filePath, targetRepositoryPath));
        public WcfResult UninstallEdesignModuleDescription(string displayName, string targetRepositoryPath) => ToWcfResult(_repository.UninstallEdesignModuleDescription(displayName, targetRepositoryPath));
        public bool IsEdesignModuleDescriptionInstalled(string displayName, string targetRepositoryPath) => _repository.IsEdesignModuleDescriptionInstalled(displayName, targetRepositoryPath);
        public WcfResult InstallSmartTemplateModule(string filePath, string targetRepositoryPath) => ToWcfResult(_repository.InstallSmartTemplateModule(filePath, targetRepositoryPath));
        public WcfResult InstallSmartTemplatePlugin(string filePath, string targetRepositoryPath) => ToWcfResult(_repository.InstallSmartTemplatePlugin(filePath, targetRepositoryPath));
        public WcfResult InstallSmartTemplateCommon(string filePath, string targetRepositoryPath) => ToWcfResult(_repository.InstallSmartTemplateCommon(filePath, targetRepositoryPath));
        public WcfResult UninstallSmartTemplateModule(string displayName, string targetRepositoryPath) => ToWcfResult(_repository.UninstallSmartTemplateModule(displayName, targetRepositoryPath));
        public WcfResult UninstallSmartTemplatePlugin(string displayName, string targetRepositoryPath) => ToWcfResult(_repository.UninstallSmartTemplatePlugin(displayName, targetRepositoryPath));
        public WcfResult UninstallSmartTemplateCommon(string displayName, string targetRepositoryPath) => ToWcfResult(_repository.UninstallSmartTemplateCommon(displayName, targetRepositoryPath));
        public bool IsSmartTemplateModuleInstalled(string displayName, string targetRepositoryPath) => _repository.IsSmartTemplateModuleInstalled(displayName, targetRepositoryPath);
        public bool IsSmartTemplatePluginInstalled(string displayName, string targetRepositoryPath) => _repository.IsSmartTemplatePluginInstalled(displayName, targetRepositoryPath);
        public bool IsSmartTemplateCommonInstalled(string displayName, string targetRepositoryPath) => _repository.IsSmartTemplateCommonInstalled(displayName, targetRepositoryPath);

        // A missing file is NotFound over WCF; an exception travels as its message.
        private static WcfResult ToWcfResult(IRemotingResult remotingResult)
        {
            var result = (RemotingResult)remotingResult;
            return new WcfResult
            {
                ExceptionMessage = result.Exception?.Message,
                DeviceID = result.DeviceID,
                DisplayName = result.DisplayName,
                RepositoryActionResult = result.RepositoryActionResult == RepositoryActionResult.FileNotFound
                    ? WcfRepositoryActionResult.NotFound
                    : (WcfRepositoryActionResult)result.RepositoryActionResult
            };
        }
    }
}
