// Stand-in of the ElreVia host (not the host itself): starts the services on a described project,
// fills the registry that plug-ins read, and does what the host's user does: login, logout, device
// update, watching and writing a variable.
using System;
using System.Threading;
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

namespace PELTELOR.ElreVia.StandIn
{
    public class Host : ILoginService, IDeviceManager
    {
        private Host(Plant plant)
        {
            Plant = plant;
            Plc = new Plc(plant);
            Live = new LiveApplication(plant, Plc);
            Messages = new Messages();
            Engine = new Engine(plant, Messages);
            Objects = new ObjectManager(plant);
            Online = new OnlineManager(Live, Objects, Messages);
            Language = new LanguageModel(plant);
        }

        public Plant Plant { get; }
        public Plc Plc { get; }
        public LiveApplication Live { get; }
        public Messages Messages { get; }
        public Engine Engine { get; }
        public ObjectManager Objects { get; }
        public OnlineManager Online { get; }
        public LanguageModel Language { get; }

        public event EventHandler<LoginServiceEventArgs> CompoundLoginFinished;
        public event EventHandler<DeviceCancelEventArgs> DeviceUpdating;

        /// <summary>
        /// Reads the project file and registers the services; the PLC's application is logged out.
        /// </summary>
        public static Host Start(string stProjectFile)
        {
            Host host = new Host(Plant.Load(stProjectFile));
            TargetSettings settings = new TargetSettings(host.Plant);
            ServiceRegistry.Clear();
            ServiceRegistry.Register<IEngine>(host.Engine);
            ServiceRegistry.Register<IObjectManager>(host.Objects);
            ServiceRegistry.Register<IOnlineManager>(host.Online);
            ServiceRegistry.Register<IOnlineUIServices>(host.Online);
            ServiceRegistry.Register<ILanguageModelManager>(host.Language);
            ServiceRegistry.Register<ILMServiceProvider>(host.Language);
            ServiceRegistry.Register<ILanguageModelUtilities2>(host.Language);
            ServiceRegistry.Register<IMessageService>(host.Messages);
            ServiceRegistry.Register<IMessageStorage>(host.Messages);
            ServiceRegistry.Register<IMessageCategory>(host.Messages);
            ServiceRegistry.Register<IDeviceLogDisplayService>(host.Messages);
            ServiceRegistry.Register<ILoginService>(host);
            ServiceRegistry.Register<IDeviceManager>(host);
            ServiceRegistry.Register<ITargetSettingsManager>(settings);
            ServiceRegistry.Register<ITargetSettingsProvider>(settings);
            return host;
        }

        public void Login()
        {
            Plc.Connect();
            Live.IsLoggedIn = true;
            Messages.Print("logged in to " + Plant.AppName);
            CompoundLoginFinished?.Invoke(this, new LoginServiceEventArgs(new[] { Plant.AppGuid }));
        }

        public void Logout()
        {
            Live.IsLoggedIn = false;
            Messages.Print("logged out of " + Plant.AppName);
        }

        public void UpdateDevice()
        {
            Messages.Print("updating device " + Plant.DeviceName);
            DeviceUpdating?.Invoke(this, new DeviceCancelEventArgs(Plant.DeviceGuid));
        }

        /// <summary>
        /// Monitors a variable (POU.NAME) in the current online application until its first value:
        /// the value, null for an empty one, or the state when there is none.
        /// </summary>
        public object Watch(string stName)
        {
            IVarRef varRef = Plant.Variable(stName);
            IOnlineApplication application = Online.GetApplication(Plant.AppGuid);
            MonitoringExpression monexp = new MonitoringExpression(varRef);
            application.AddMonitoringExpression(monexp);
            try
            {
                Pump(() => monexp.State != VarRefState.Updating);
            }
            finally
            {
                application.RemoveMonitoringExpression(monexp);
            }
            if (monexp.State != VarRefState.Good)
                return monexp.State;
            if (monexp.RawValue.Length == 0)
                return null;
            return Language.ConvertRaw(monexp.RawValue, ((IAddressInfo3)varRef.AddressInfo).Type, Plant.AppGuid, Plant.ByteOrder);
        }

        public void Write(string stName, string stValue)
        {
            MonitoringExpression monexp = new MonitoringExpression(Plant.Variable(stName)) { PreparedValue = Plant.Number(stValue) };
            Online.GetApplication(Plant.AppGuid).WriteVariables(new IOnlineVarRef[] { monexp });
        }

        /// <summary>
        /// Runs the message loop until done or 5 seconds have passed.
        /// </summary>
        public static void Pump(Func<bool> done)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(5);
            while (!done() && DateTime.UtcNow < end)
            {
                Application.DoEvents();
                Thread.Sleep(1);
            }
        }
    }
}
