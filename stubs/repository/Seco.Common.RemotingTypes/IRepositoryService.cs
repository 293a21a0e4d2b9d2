// Stand-in for Seco.Common.RemotingTypes.IRepositoryService of the automation platform's repository service: the
// operations its client (011) calls and the message event it subscribes, plus the message delegates that the
// client's WCF proxy declares as events (named after their parameters; a prompt's choice and result are ints).
using System;

namespace Seco.Common.RemotingTypes
{
    public delegate void Error_Message(string stMessage);
    public delegate void Information_Message(string stMessage);
    public delegate void Warning_Message(string stMessage);
    public delegate void ResetStoredResult_StoredResultKey(string stStoredResultKey);
    public delegate void Error_Message_MessageKey_MessageArguments(string stMessage, string stMessageKey, params object[] messageArguments);
    public delegate void Information_Message_MessageKey_MessageArguments(string stMessage, string stMessageKey, params object[] messageArguments);
    public delegate void Warning_Message_MessageKey_MessageArguments(string stMessage, string stMessageKey, params object[] messageArguments);
    public delegate void ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs);
    public delegate void InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs);
    public delegate void WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs);
    public delegate void ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments);
    public delegate void InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments);
    public delegate void WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments);
    public delegate int MultipleChoicePrompt_Message_Options_InitialSelection_Cancellable_MessageKey_MessageArguments(string stMessage, string[] options, int nInitialSelection, bool bCancellable, string stMessageKey, params object[] messageArguments);
    public delegate int MultipleChoicePromptWithDetails_Message_Options_InitialSelection_Cancellable_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments(string stMessage, string[] options, int nInitialSelection, bool bCancellable, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments);
    public delegate int Prompt_Message_Choice_DefaultResult(string stMessage, int choice, int defaultResult);
    public delegate int Prompt_Message_Choice_DefaultResult_MessageKey_MessageArguments(string stMessage, int choice, int defaultResult, string stMessageKey, params object[] messageArguments);
    public delegate int Prompt_Message_Choice_DefaultResult_StoreResultText_StoredResultKey(string stMessage, int choice, int defaultResult, string stStoreResultText, string stStoredResultKey);
    public delegate int Prompt_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_MessageKey_MessageArguments(string stMessage, int choice, int defaultResult, string stStoreResultText, string stStoredResultKey, string stMessageKey, params object[] messageArguments);
    public delegate int Prompt_Message_Items_Choice_DefaultResult_Selection(string stMessage, string[] items, int choice, int defaultResult, ref int selection);
    public delegate int Prompt_Message_Items_Choice_DefaultResult_Selection_MessageKey_MessageArguments(string stMessage, string[] items, int choice, int defaultResult, ref int selection, string stMessageKey, params object[] messageArguments);
    public delegate int PromptWithDetails_Message_Choice_DefaultResult_DetailsClickHandler_DetailsClickArgs(string stMessage, int choice, int defaultResult, EventHandler detailsClickHandler, EventArgs detailsClickArgs);
    public delegate int PromptWithDetails_Message_Choice_DefaultResult_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments(string stMessage, int choice, int defaultResult, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments);
    public delegate int PromptWithDetails_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_DetailsClickHandler_DetailsClickArgs(string stMessage, int choice, int defaultResult, string stStoreResultText, string stStoredResultKey, EventHandler detailsClickHandler, EventArgs detailsClickArgs);
    public delegate int PromptWithDetails_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments(string stMessage, int choice, int defaultResult, string stStoreResultText, string stStoredResultKey, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments);
    public delegate int PromptWithDetails_Message_Items_Choice_DefaultResult_Selection_DetailsClickHandler_DetailsClickArgs(string stMessage, string[] items, int choice, int defaultResult, ref int selection, EventHandler detailsClickHandler, EventArgs detailsClickArgs);
    public delegate int PromptWithDetails_Message_Items_Choice_DefaultResult_Selection_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments(string stMessage, string[] items, int choice, int defaultResult, ref int selection, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments);

    public interface IRepositoryService
    {
        event Error_Message Error_Message;

        IRemotingResult InstallLibrary(string filePath, string targetRepositoryPath);
        IRemotingResult UninstallLibrary(string libraryId, string targetRepositoryPath);
        bool IsLibraryInstalled(string libraryId, string targetRepositoryPath);

        IRemotingResult InstallDeviceDescription(string filePath, string targetRepositoryPath);
        IRemotingResult UninstallDeviceDescription(string deviceId, string targetRepositoryPath);
        bool IsDeviceDescriptionInstalled(string deviceId, string targetRepositoryPath);

        IRemotingResult InstallEdesignRuleAssembly(string filePath, string targetRepositoryPath);
        IRemotingResult UninstallEdesignRuleAssembly(string displayName, string targetRepositoryPath);
        bool IsEdesignRuleAssemblyInstalled(string displayName, string targetRepositoryPath);

        IRemotingResult InstallEdesignModuleDescription(string filePath, string targetRepositoryPath);
        IRemotingResult UninstallEdesignModuleDescription(string displayName, string targetRepositoryPath);
        bool IsEdesignModuleDescriptionInstalled(string displayName, string targetRepositoryPath);

        IRemotingResult InstallSmartTemplateModule(string filePath, string targetRepositoryPath);
        IRemotingResult UninstallSmartTemplateModule(string displayName, string targetRepositoryPath);
        bool IsSmartTemplateModuleInstalled(string displayName, string targetRepositoryPath);

        IRemotingResult InstallSmartTemplatePlugin(string filePath, string targetRepositoryPath);
        IRemotingResult UninstallSmartTemplatePlugin(string displayName, string targetRepositoryPath);
        bool IsSmartTemplatePluginInstalled(string displayName, string targetRepositoryPath);

        IRemotingResult InstallSmartTemplateCommon(string filePath, string targetRepositoryPath);
        IRemotingResult UninstallSmartTemplateCommon(string displayName, string targetRepositoryPath);
        bool IsSmartTemplateCommonInstalled(string displayName, string targetRepositoryPath);
    }
}
