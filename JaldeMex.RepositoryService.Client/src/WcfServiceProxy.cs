/*
 * Acts as the client side of the repository service: each call on the IRepositoryService interface
 * is forwarded over a WCF channel to the matching operation of the generated service contract.
 * Install and uninstall calls return a WcfResult, and every one of them goes through
 * CreateRemotingResultFromWcfResult, which throws when the service reported an exception message
 * and otherwise copies the fields into a RemotingResult. Query calls return the service's bool
 * unchanged. A block of interaction events follows, each a private backing event with a public
 * add/remove wrapper, raised only through the matching Fire_ methods. Construct with one of the
 * constructors first, then call operations; the channel itself comes from ClientBase.
 */
using System;
using System.ComponentModel.Composition;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

using Seco.Common.RemotingTypes;
using JaldeMex.RepositoryService.Client.WcfService;

namespace JaldeMex.RepositoryService.Client
{
    /// <summary>
    /// Serves as a WCF client for the IWcfRepositoryService contract and also implements the local
    /// IRepositoryService, so callers can use the remote service through the local interface. Any
    /// communication or fault exception thrown by the channel passes straight to the caller,
    /// because no forwarding method catches anything.
    /// </summary>
    public class WcfServiceProxy : ClientBase<WcfService.IWcfRepositoryService>, Seco.Common.RemotingTypes.IRepositoryService
    {
        /// <summary>
        /// Leaves ClientBase to choose the endpoint for the contract from the application
        /// configuration, so configuration must describe a usable endpoint before the first call.
        /// </summary>
        public WcfServiceProxy() : base()
        {
            return;
        }
        /// <summary>
        /// Takes the endpoint settings from the configuration entry named by endpointName instead
        /// of the default lookup.
        /// </summary>
        public WcfServiceProxy(string endpointName) : base(endpointName)
        {
            return;
        }
        /// <summary>
        /// Configures the client entirely in code. The address string is turned into an
        /// EndpointAddress here, so a null or malformed address fails at construction rather than
        /// on the first call.
        /// </summary>
        public WcfServiceProxy(System.ServiceModel.Channels.Binding binding, string address) : base(binding, new System.ServiceModel.EndpointAddress(address))
        {
            return;
        }
        /// <summary>
        /// Returns the service's string as is, with no conversion through
        /// CreateRemotingResultFromWcfResult; base.Channel is the same channel the other methods
        /// reach through Channel.
        /// </summary>
        public string GetData(int value)
        {
            return base.Channel.GetData(value);
        }
        /// <summary>
        /// Sends the file path and target repository path unchanged; the service's WcfResult then
        /// becomes an IRemotingResult, or an exception if the service returned an exception
        /// message.
        /// </summary>
        public IRemotingResult InstallLibrary(string filePath, string targetRepositoryPath)
        {
            return CreateRemotingResultFromWcfResult(Channel.InstallLibrary(filePath, targetRepositoryPath));
        }

        /// <summary>
        /// Identifies the library by libraryId rather than by file path, unlike InstallLibrary; the
        /// result goes through the same conversion and can throw the same way.
        /// </summary>
        public IRemotingResult UninstallLibrary(string libraryId, string targetRepositoryPath)
        {
            return CreateRemotingResultFromWcfResult (Channel.UninstallLibrary(libraryId, targetRepositoryPath));
        }
        /// <summary>
        /// Query methods like this return the service's bool directly, so they never throw from the
        /// ExceptionMessage check; only channel failures can surface here.
        /// </summary>
        public bool IsLibraryInstalled(string libraryId, string targetRepositoryPath)
        {
            return Channel.IsLibraryInstalled(libraryId, targetRepositoryPath);
        }
        /// <summary>
        /// Follows the same pattern as InstallLibrary: the path pair is passed through and the
        /// WcfResult is converted, so the returned object carries the DeviceID and DisplayName the
        /// service filled in.
        /// </summary>
        public IRemotingResult InstallDeviceDescription(string filePath, string targetRepositoryPath)
        {
            return CreateRemotingResultFromWcfResult(Channel.InstallDeviceDescription(filePath, targetRepositoryPath));
        }
        /// <summary>
        /// Removes by deviceId in the given repository; a service-side error arrives as a thrown
        /// Exception carrying only the service's message text.
        /// </summary>
        public IRemotingResult UninstallDeviceDescription(string deviceId, string targetRepositoryPath)
        {
            return CreateRemotingResultFromWcfResult(Channel.UninstallDeviceDescription(deviceId, targetRepositoryPath));
        }
        /// <summary>
        /// Checks by deviceId, the same key UninstallDeviceDescription takes, against
        /// targetRepositoryPath.
        /// </summary>
        public bool IsDeviceDescriptionInstalled(string deviceId, string targetRepositoryPath)
        {
            return Channel.IsDeviceDescriptionInstalled(deviceId, targetRepositoryPath);
        }
        /// <summary>
        /// Installs from a file path; the matching uninstall and query calls below take a
        /// displayName instead, so callers must keep the DisplayName from the returned result to
        /// address the item later.
        /// </summary>
        public IRemotingResult InstallEdesignRuleAssembly(string filePath, string targetRepositoryPath)
        {
            return CreateRemotingResultFromWcfResult(Channel.InstallEdesignRuleAssembly(filePath, targetRepositoryPath));
        }
        /// <summary>
        /// These three install methods differ only in the service operation they call; each
        /// converts its WcfResult the same way.
        /// </summary>
        public IRemotingResult InstallSmartTemplateModule(string filePath, string targetRepositoryPath)
        {
            return CreateRemotingResultFromWcfResult(Channel.InstallSmartTemplateModule(filePath, targetRepositoryPath));
        }
        public IRemotingResult InstallSmartTemplatePlugin(string filePath, string targetRepositoryPath)
        {
            return CreateRemotingResultFromWcfResult(Channel.InstallSmartTemplatePlugin(filePath, targetRepositoryPath));
        }
        public IRemotingResult InstallSmartTemplateCommon(string filePath, string targetRepositoryPath)
        {
            return CreateRemotingResultFromWcfResult(Channel.InstallSmartTemplateCommon(filePath, targetRepositoryPath));
        }
        /// <summary>
        /// Identifies the module by displayName, as do the plugin and common variants that follow,
        /// each sent unchanged to its own service operation.
        /// </summary>
        public IRemotingResult UninstallSmartTemplateModule(string displayName, string targetRepositoryPath)
        {
            return CreateRemotingResultFromWcfResult(Channel.UninstallSmartTemplateModule(displayName, targetRepositoryPath));
        }
        public IRemotingResult UninstallSmartTemplatePlugin(string displayName, string targetRepositoryPath)
        {
            return CreateRemotingResultFromWcfResult(Channel.UninstallSmartTemplatePlugin(displayName, targetRepositoryPath));
        }
        public IRemotingResult UninstallSmartTemplateCommon(string displayName, string targetRepositoryPath)
        {
            return CreateRemotingResultFromWcfResult(Channel.UninstallSmartTemplateCommon(displayName, targetRepositoryPath));
        }
        /// <summary>
        /// Returns the service's answer for the module displayName; it performs no conversion and
        /// no exception-message check.
        /// </summary>
        public bool IsSmartTemplateModuleInstalled(string displayName, string targetRepositoryPath)
        {
            return Channel.IsSmartTemplateModuleInstalled(displayName, targetRepositoryPath);
        }
        public bool IsSmartTemplatePluginInstalled(string displayName, string targetRepositoryPath)
        {
            return Channel.IsSmartTemplatePluginInstalled(displayName, targetRepositoryPath);
        }
        public bool IsSmartTemplateCommonInstalled(string displayName, string targetRepositoryPath)
        {
            return Channel.IsSmartTemplateCommonInstalled(displayName, targetRepositoryPath);
        }
        /// <summary>
        /// Goes through the same conversion as every other uninstall, so a non-null
        /// ExceptionMessage from the service becomes a thrown Exception here.
        /// </summary>
        public IRemotingResult UninstallEdesignRuleAssembly(string displayName, string targetRepositoryPath)
        {
            return CreateRemotingResultFromWcfResult(Channel.UninstallEdesignRuleAssembly(displayName, targetRepositoryPath));
        }
        public bool IsEdesignRuleAssemblyInstalled(string displayName, string targetRepositoryPath)
        {
            return Channel.IsEdesignRuleAssemblyInstalled(displayName, targetRepositoryPath);
        }
        /// <summary>
        /// Installs from a file path and, as with the rule assembly, the uninstall and query
        /// methods that follow expect a displayName.
        /// </summary>
        public IRemotingResult InstallEdesignModuleDescription(string filePath, string targetRepositoryPath)
        {
            return CreateRemotingResultFromWcfResult(Channel.InstallEdesignModuleDescription(filePath, targetRepositoryPath));
        }
        public IRemotingResult UninstallEdesignModuleDescription(string displayName, string targetRepositoryPath)
        {
            return CreateRemotingResultFromWcfResult(Channel.UninstallEdesignModuleDescription(displayName, targetRepositoryPath));
        }
        public bool IsEdesignModuleDescriptionInstalled(string displayName, string targetRepositoryPath)
        {
            return Channel.IsEdesignModuleDescriptionInstalled(displayName, targetRepositoryPath);
        }

        /// <summary>
        /// Converts a service result into the local result type. It throws if the service set
        /// ExceptionMessage; otherwise it copies DeviceID and DisplayName and maps the action
        /// result between the two enum types by member name. Each install and uninstall method in
        /// this class returns through here.
        /// </summary>
        private IRemotingResult CreateRemotingResultFromWcfResult(WcfResult wcfResul)
        {
            // The result object is created before the error check, but it is discarded when the
            // check throws, so callers never see a partially filled result.
            RemotingResult rr = new RemotingResult();

            // Any non-null message counts as a failure, including an empty string; only null lets
            // the result through.
            if (wcfResul.ExceptionMessage != null)
            {
                // Wraps the service's message in a plain System.Exception, so callers get the text
                // but not the service-side exception type or stack.
                throw new Exception(wcfResul.ExceptionMessage);
            }

            // Both identifiers are copied as received; whichever one the operation does not use is
            // left as the service sent it.
            rr.DeviceID = wcfResul.DeviceID;
            rr.DisplayName = wcfResul.DisplayName;

            // TryParse writes to this variable even when parsing fails, giving it the enum's
            // default value, so it is always assigned before use.
            RepositoryActionResult repoActionResult;
            // Maps by name, not by number: the service enum value is turned into its name and
            // parsed in the local enum, so a member with the same name maps across even if its
            // numeric value differs. If the name is not found, TryParse returns false, which is
            // ignored, and the default value is kept. A value with no name on the service side
            // becomes its digits, which TryParse accepts as that number.
            Enum.TryParse(wcfResul.RepositoryActionResult.ToString(), out repoActionResult);
            // Stores whichever value the mapping produced, the parsed member or the default when
            // parsing failed, with no further check.
            rr.RepositoryActionResult = repoActionResult;

            return rr;
        }

        #region IInteractionHost events

        /// <summary>
        /// Each interaction event has this pattern: a private event that holds the handlers and is
        /// raised by a Fire_ method, plus a public event whose accessors forward subscribe and
        /// unsubscribe to it.
        /// </summary>
        private event Error_Message Error_Message_Event;
        /// <summary>
        /// Subscribing here adds the handler to Error_Message_Event, which Fire_Error_Message
        /// raises.
        /// </summary>
        public event Error_Message Error_Message
        {
            add { Error_Message_Event += value; }
            remove { Error_Message_Event -= value; }
        }
        /// <summary>
        /// Carries a message key and arguments besides the text; raised by
        /// Fire_Error_Message_MessageKey_MessageArguments.
        /// </summary>
        private event Error_Message_MessageKey_MessageArguments Error_Message_MessageKey_MessageArguments_Event;
        public event Error_Message_MessageKey_MessageArguments Error_Message_MessageKey_MessageArguments
        {
            add { Error_Message_MessageKey_MessageArguments_Event += value; }
            remove { Error_Message_MessageKey_MessageArguments_Event -= value; }
        }
        /// <summary>
        /// The "WithDetails" variants also carry an EventHandler and EventArgs supplied by the
        /// caller of the Fire_ method, passed to handlers unchanged.
        /// </summary>
        private event ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs_Event;
        public event ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs
        {
            add { ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs_Event += value; }
            remove { ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs_Event -= value; }
        }
        private event ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event;
        public event ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments
        {
            add { ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event += value; }
            remove { ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event -= value; }
        }
        private event Information_Message Information_Message_Event;
        public event Information_Message Information_Message
        {
            add { Information_Message_Event += value; }
            remove { Information_Message_Event -= value; }
        }
        private event Information_Message_MessageKey_MessageArguments Information_Message_MessageKey_MessageArguments_Event;
        public event Information_Message_MessageKey_MessageArguments Information_Message_MessageKey_MessageArguments
        {
            add { Information_Message_MessageKey_MessageArguments_Event += value; }
            remove { Information_Message_MessageKey_MessageArguments_Event -= value; }
        }
        private event InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs_Event;
        public event InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs
        {
            add { InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs_Event += value; }
            remove { InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs_Event -= value; }
        }
        private event InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event;
        public event InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments
        {
            add { InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event += value; }
            remove { InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event -= value; }
        }
        /// <summary>
        /// Unlike the message events, the two multiple-choice prompt delegates are raised through
        /// Fire_ methods that return an int.
        /// </summary>
        private event MultipleChoicePrompt_Message_Options_InitialSelection_Cancellable_MessageKey_MessageArguments MultipleChoicePrompt_Message_Options_InitialSelection_Cancellable_MessageKey_MessageArguments_Event;
        public event MultipleChoicePrompt_Message_Options_InitialSelection_Cancellable_MessageKey_MessageArguments MultipleChoicePrompt_Message_Options_InitialSelection_Cancellable_MessageKey_MessageArguments
        {
            add { MultipleChoicePrompt_Message_Options_InitialSelection_Cancellable_MessageKey_MessageArguments_Event += value; }
            remove { MultipleChoicePrompt_Message_Options_InitialSelection_Cancellable_MessageKey_MessageArguments_Event -= value; }
        }
        private event MultipleChoicePromptWithDetails_Message_Options_InitialSelection_Cancellable_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments MultipleChoicePromptWithDetails_Message_Options_InitialSelection_Cancellable_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event;
        public event MultipleChoicePromptWithDetails_Message_Options_InitialSelection_Cancellable_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments MultipleChoicePromptWithDetails_Message_Options_InitialSelection_Cancellable_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments
        {
            add { MultipleChoicePromptWithDetails_Message_Options_InitialSelection_Cancellable_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event += value; }
            remove { MultipleChoicePromptWithDetails_Message_Options_InitialSelection_Cancellable_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event -= value; }
        }
        /// <summary>
        /// The Prompt_ events and their PromptWithDetails_ forms follow the same add/remove
        /// forwarding; no Fire_ method in this class raises them.
        /// </summary>
        private event Prompt_Message_Choice_DefaultResult Prompt_Message_Choice_DefaultResult_Event;
        public event Prompt_Message_Choice_DefaultResult Prompt_Message_Choice_DefaultResult
        {
            add { Prompt_Message_Choice_DefaultResult_Event += value; }
            remove { Prompt_Message_Choice_DefaultResult_Event -= value; }
        }
        private event Prompt_Message_Choice_DefaultResult_MessageKey_MessageArguments Prompt_Message_Choice_DefaultResult_MessageKey_MessageArguments_Event;
        public event Prompt_Message_Choice_DefaultResult_MessageKey_MessageArguments Prompt_Message_Choice_DefaultResult_MessageKey_MessageArguments
        {
            add { Prompt_Message_Choice_DefaultResult_MessageKey_MessageArguments_Event += value; }
            remove { Prompt_Message_Choice_DefaultResult_MessageKey_MessageArguments_Event -= value; }
        }
        /// <summary>
        /// This form also carries StoreResultText and StoredResultKey parameters, per its
        /// delegate's name.
        /// </summary>
        private event Prompt_Message_Choice_DefaultResult_StoreResultText_StoredResultKey Prompt_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_Event;
        public event Prompt_Message_Choice_DefaultResult_StoreResultText_StoredResultKey Prompt_Message_Choice_DefaultResult_StoreResultText_StoredResultKey
        {
            add { Prompt_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_Event += value; }
            remove { Prompt_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_Event -= value; }
        }
        private event Prompt_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_MessageKey_MessageArguments Prompt_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_MessageKey_MessageArguments_Event;
        public event Prompt_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_MessageKey_MessageArguments Prompt_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_MessageKey_MessageArguments
        {
            add { Prompt_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_MessageKey_MessageArguments_Event += value; }
            remove { Prompt_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_MessageKey_MessageArguments_Event -= value; }
        }
        private event Prompt_Message_Items_Choice_DefaultResult_Selection Prompt_Message_Items_Choice_DefaultResult_Selection_Event;
        public event Prompt_Message_Items_Choice_DefaultResult_Selection Prompt_Message_Items_Choice_DefaultResult_Selection
        {
            add { Prompt_Message_Items_Choice_DefaultResult_Selection_Event += value; }
            remove { Prompt_Message_Items_Choice_DefaultResult_Selection_Event -= value; }
        }
        private event Prompt_Message_Items_Choice_DefaultResult_Selection_MessageKey_MessageArguments Prompt_Message_Items_Choice_DefaultResult_Selection_MessageKey_MessageArguments_Event;
        public event Prompt_Message_Items_Choice_DefaultResult_Selection_MessageKey_MessageArguments Prompt_Message_Items_Choice_DefaultResult_Selection_MessageKey_MessageArguments
        {
            add { Prompt_Message_Items_Choice_DefaultResult_Selection_MessageKey_MessageArguments_Event += value; }
            remove { Prompt_Message_Items_Choice_DefaultResult_Selection_MessageKey_MessageArguments_Event -= value; }
        }
        private event PromptWithDetails_Message_Choice_DefaultResult_DetailsClickHandler_DetailsClickArgs PromptWithDetails_Message_Choice_DefaultResult_DetailsClickHandler_DetailsClickArgs_Event;
        public event PromptWithDetails_Message_Choice_DefaultResult_DetailsClickHandler_DetailsClickArgs PromptWithDetails_Message_Choice_DefaultResult_DetailsClickHandler_DetailsClickArgs
        {
            add { PromptWithDetails_Message_Choice_DefaultResult_DetailsClickHandler_DetailsClickArgs_Event += value; }
            remove { PromptWithDetails_Message_Choice_DefaultResult_DetailsClickHandler_DetailsClickArgs_Event -= value; }
        }
        private event PromptWithDetails_Message_Choice_DefaultResult_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments PromptWithDetails_Message_Choice_DefaultResult_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event;
        public event PromptWithDetails_Message_Choice_DefaultResult_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments PromptWithDetails_Message_Choice_DefaultResult_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments
        {
            add { PromptWithDetails_Message_Choice_DefaultResult_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event += value; }
            remove { PromptWithDetails_Message_Choice_DefaultResult_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event -= value; }
        }
        private event PromptWithDetails_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_DetailsClickHandler_DetailsClickArgs PromptWithDetails_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_DetailsClickHandler_DetailsClickArgs_Event;
        public event PromptWithDetails_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_DetailsClickHandler_DetailsClickArgs PromptWithDetails_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_DetailsClickHandler_DetailsClickArgs
        {
            add { PromptWithDetails_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_DetailsClickHandler_DetailsClickArgs_Event += value; }
            remove { PromptWithDetails_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_DetailsClickHandler_DetailsClickArgs_Event -= value; }
        }
        private event PromptWithDetails_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments PromptWithDetails_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event;
        public event PromptWithDetails_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments PromptWithDetails_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments
        {
            add { PromptWithDetails_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event += value; }
            remove { PromptWithDetails_Message_Choice_DefaultResult_StoreResultText_StoredResultKey_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event -= value; }
        }
        private event PromptWithDetails_Message_Items_Choice_DefaultResult_Selection_DetailsClickHandler_DetailsClickArgs PromptWithDetails_Message_Items_Choice_DefaultResult_Selection_DetailsClickHandler_DetailsClickArgs_Event;
        public event PromptWithDetails_Message_Items_Choice_DefaultResult_Selection_DetailsClickHandler_DetailsClickArgs PromptWithDetails_Message_Items_Choice_DefaultResult_Selection_DetailsClickHandler_DetailsClickArgs
        {
            add { PromptWithDetails_Message_Items_Choice_DefaultResult_Selection_DetailsClickHandler_DetailsClickArgs_Event += value; }
            remove { PromptWithDetails_Message_Items_Choice_DefaultResult_Selection_DetailsClickHandler_DetailsClickArgs_Event -= value; }
        }
        private event PromptWithDetails_Message_Items_Choice_DefaultResult_Selection_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments PromptWithDetails_Message_Items_Choice_DefaultResult_Selection_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event;
        public event PromptWithDetails_Message_Items_Choice_DefaultResult_Selection_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments PromptWithDetails_Message_Items_Choice_DefaultResult_Selection_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments
        {
            add { PromptWithDetails_Message_Items_Choice_DefaultResult_Selection_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event += value; }
            remove { PromptWithDetails_Message_Items_Choice_DefaultResult_Selection_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event -= value; }
        }
        /// <summary>
        /// Takes only a stored-result key; raised by Fire_ResetStoredResult_StoredResultKey.
        /// </summary>
        private event ResetStoredResult_StoredResultKey ResetStoredResult_StoredResultKey_Event;
        public event ResetStoredResult_StoredResultKey ResetStoredResult_StoredResultKey
        {
            add { ResetStoredResult_StoredResultKey_Event += value; }
            remove { ResetStoredResult_StoredResultKey_Event -= value; }
        }
        /// <summary>
        /// The Warning_ events mirror the Error_ and Information_ sets: plain, keyed, with details,
        /// and with details and key.
        /// </summary>
        private event Warning_Message Warning_Message_Event;
        public event Warning_Message Warning_Message
        {
            add { Warning_Message_Event += value; }
            remove { Warning_Message_Event -= value; }
        }
        private event Warning_Message_MessageKey_MessageArguments Warning_Message_MessageKey_MessageArguments_Event;
        public event Warning_Message_MessageKey_MessageArguments Warning_Message_MessageKey_MessageArguments
        {
            add { Warning_Message_MessageKey_MessageArguments_Event += value; }
            remove { Warning_Message_MessageKey_MessageArguments_Event -= value; }
        }
        private event WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs_Event;
        public event WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs
        {
            add { WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs_Event += value; }
            remove { WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs_Event -= value; }
        }
        private event WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event;
        public event WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments
        {
            add { WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event += value; }
            remove { WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event -= value; }
        }

        /// <summary>
        /// Raises Error_Message with the given text and does nothing when no handler is subscribed.
        /// </summary>
        public void Fire_Error_Message(string stMessage)
        {
            // The null-conditional call reads the delegate once, so a handler removed between the
            // check and the call cannot turn the call into a null invocation.
            Error_Message_Event?.Invoke(stMessage);
        }
        // ReSharper disable once MethodOverloadWithOptionalParameter
        public void Fire_Error_Message_MessageKey_MessageArguments(string stMessage, string stMessageKey, params object[] messageArguments)
        {
            // The params array reaches handlers as a single object[]; a caller who passes no
            // arguments sends an empty array, not null.
            Error_Message_MessageKey_MessageArguments_Event?.Invoke(stMessage, stMessageKey, messageArguments);
        }
        /// <summary>
        /// Passes the details handler and its args through without calling them; only a subscriber
        /// can decide whether to invoke detailsClickHandler.
        /// </summary>
        public void Fire_ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
        {
            ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs_Event?.Invoke(stMessage, detailsClickHandler, detailsClickArgs);
        }
        // ReSharper disable once MethodOverloadWithOptionalParameter
        public void Fire_ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
        {
            ErrorWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event?.Invoke(stMessage, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
        }
        /// <summary>
        /// Raises the information event and, like the other void Fire_ methods, is a no-op when
        /// nothing is subscribed.
        /// </summary>
        public void Fire_Information_Message(string stMessage)
        {
            Information_Message_Event?.Invoke(stMessage);
        }
        // ReSharper disable once MethodOverloadWithOptionalParameter
        public void Fire_Information_Message_MessageKey_MessageArguments(string stMessage, string stMessageKey, params object[] messageArguments)
        {
            Information_Message_MessageKey_MessageArguments_Event?.Invoke(stMessage, stMessageKey, messageArguments);
        }
        public void Fire_InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
        {
            InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs_Event?.Invoke(stMessage, detailsClickHandler, detailsClickArgs);
        }
        // ReSharper disable once MethodOverloadWithOptionalParameter
        public void Fire_InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
        {
            InformationWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event?.Invoke(stMessage, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
        }
        // ReSharper disable once MethodOverloadWithOptionalParameter
        public int Fire_MultipleChoicePrompt_Message_Options_InitialSelection_Cancellable_MessageKey_MessageArguments(string stMessage, string[] options, int nInitialSelection, bool bCancellable, string stMessageKey, params object[] messageArguments)
        {
            // Invokes the delegate without a null check, so a handler must be subscribed before
            // this is called. With several handlers subscribed, the int returned is that of the
            // last handler invoked.
            return MultipleChoicePrompt_Message_Options_InitialSelection_Cancellable_MessageKey_MessageArguments_Event(stMessage, options, nInitialSelection, bCancellable, stMessageKey, messageArguments);
        }
        // ReSharper disable once MethodOverloadWithOptionalParameter
        public int Fire_MultipleChoicePromptWithDetails_Message_Options_InitialSelection_Cancellable_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments(string stMessage, string[] options, int nInitialSelection, bool bCancellable, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
        {
            // Has the same precondition and return rule as the plain multiple-choice prompt, and
            // also passes the details handler and its args through to the handler.
            return MultipleChoicePromptWithDetails_Message_Options_InitialSelection_Cancellable_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event(stMessage, options, nInitialSelection, bCancellable, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
        }
        /// <summary>
        /// Sends only the key; any clearing of a stored result is left to the subscribed handlers.
        /// </summary>
        public void Fire_ResetStoredResult_StoredResultKey(string stStoredResultKey)
        {
            ResetStoredResult_StoredResultKey_Event?.Invoke(stStoredResultKey);
        }
        /// <summary>
        /// Raises the plain warning event; like the other void Fire_ methods it returns nothing, so
        /// callers get no sign that a handler ran.
        /// </summary>
        public void Fire_Warning_Message(string stMessage)
        {
            Warning_Message_Event?.Invoke(stMessage);
        }
        // ReSharper disable once MethodOverloadWithOptionalParameter
        public void Fire_Warning_Message_MessageKey_MessageArguments(string stMessage, string stMessageKey, params object[] messageArguments)
        {
            Warning_Message_MessageKey_MessageArguments_Event?.Invoke(stMessage, stMessageKey, messageArguments);
        }
        /// <summary>
        /// The details handler and args are forwarded unchanged, exactly as in the error and
        /// information details variants.
        /// </summary>
        public void Fire_WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
        {
            WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs_Event?.Invoke(stMessage, detailsClickHandler, detailsClickArgs);
        }
        // ReSharper disable once MethodOverloadWithOptionalParameter
        public void Fire_WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
        {
            // Passes all five values in the caller's order; handlers receive the key and arguments
            // after the details handler and args.
            WarningWithDetails_Message_DetailsClickHandler_DetailsClickArgs_MessageKey_MessageArguments_Event?.Invoke(stMessage, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
        }
        #endregion IInteractionHost events

    }
}
