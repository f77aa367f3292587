/*
 * Holds two process-wide tables, created once by the static constructor and shared by every
 * caller, mapping string keys to lists of object instances and lists of strings.
 */
using System.Collections.Generic;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.Types.Waves
{
    public class WaveManager
    {
        public static Dictionary<string, List<IObjectInstance>> WaveRefs { get; private set; }
        public static Dictionary<string, List<string>> WaveSlotRefs { get; private set; }

        static WaveManager()
        {
            WaveRefs = new Dictionary<string, List<IObjectInstance>>();
            WaveSlotRefs = new Dictionary<string, List<string>>();
        }
    }
}
