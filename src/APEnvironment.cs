/*
 * Gives the plug-in's classes static access to the host's services. Every property does a fresh
 * registry lookup by interface type each time it is read, and nothing is cached. A caller
 * therefore sees whatever is registered at the moment of the call and must handle null itself.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.SystemServices;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceCommunicationEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.OnlineCommands;
using PELTELOR.ElreVia.OnlineUI;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// The plug-in's access to the services of the host, each read from the registry that the
    /// host fills; a service that the host does not offer gives null.
    /// </summary>
    internal static class APEnvironment
    {
        internal static IOnlineManager OnlineMgr => ServiceRegistry.Get<IOnlineManager>();

        internal static IOnlineUIServices OnlineUIMgr => ServiceRegistry.Get<IOnlineUIServices>();

        internal static ILanguageModelManager LanguageModelMgr => ServiceRegistry.Get<ILanguageModelManager>();

        internal static ILMServiceProvider LMServiceProvider => ServiceRegistry.Get<ILMServiceProvider>();

        internal static IMessageService MessageService => ServiceRegistry.Get<IMessageService>();

        internal static IMessageStorage MessageStorage => ServiceRegistry.Get<IMessageStorage>();

        /// <summary>
        /// The category is found by its interface type alone. Whichever IMessageCategory is
        /// registered serves as the download category.
        /// </summary>
        internal static IMessageCategory DownloadMessageCategory => ServiceRegistry.Get<IMessageCategory>();

        internal static IEngine Engine => ServiceRegistry.Get<IEngine>();

        internal static IObjectManager ObjectMgr => ServiceRegistry.Get<IObjectManager>();

        internal static IWin32Window FrameForm => ServiceRegistry.Get<IWin32Window>();

        internal static IDeviceManager DeviceMgr => ServiceRegistry.Get<IDeviceManager>();

        internal static ITargetSettingsManager TargetSettingsMgr => ServiceRegistry.Get<ITargetSettingsManager>();

        internal static ITargetSettingsProvider TargetSettingsProvider => ServiceRegistry.Get<ITargetSettingsProvider>();

        /// <summary>
        /// Although it is a method, it does the same lookup as the properties and builds no object
        /// of its own.
        /// </summary>
        internal static ILoginService CreateLoginServiceWrapper() => ServiceRegistry.Get<ILoginService>();

        internal static IDeviceLogDisplayService DeviceLogDisplayServiceOrNull => ServiceRegistry.Get<IDeviceLogDisplayService>();

        /// <summary>
        /// CallstackSection.Load tolerates null here and then leaves each entry's location
        /// information null.
        /// </summary>
        internal static ILanguageModelUtilities2 LanguageModelUtilitiesOrNull => ServiceRegistry.Get<ILanguageModelUtilities2>();
    }
}
