/*
 * Registers as a target settings user and exposes the runtime version setting, which is fetched
 * from the provider anew on every read of RuntimeVersion.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.SystemServices;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.CoreDump
{
    [TypeGuid("{FE062D02-3753-4FC7-9FB7-A4EA23319320}")]
    class LocalTargetSettings : ITargetSettingsUser
    {
        internal static IRegisteredTargetSetting RuntimeVersion => APEnvironment.TargetSettingsProvider.GetSetting("runtime_identification\\version");
    }
}
