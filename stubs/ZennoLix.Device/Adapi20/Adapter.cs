// Stand-in for the ADAPI 2.0 console adapter of the player driver library (namespace ZennoLix.Adapi20.Console).
using System.Collections.Generic;
using System.Linq;
using ZennoLix.Device;

namespace ZennoLix.Adapi20.Console
{
    public class Adapter : DriverBase
    {
        private Adapter(string host, int port) : base(host, port) { }

        public static Adapter Create(string host, int port)
        {
            return new Adapter(host, port);
        }

        public bool Play(DeviceFile file)
        {
            return PlayFile(file, false);
        }

        public bool PlayCustom(DeviceFile file)
        {
            return PlayFile(file, true);
        }

        public bool SetWanMode()
        {
            return Call("POST", "/driver/wan");
        }

        public bool ChangeSettings(Dictionary<string, string> settings)
        {
            return Call("POST", "/driver/settings", Lines(settings.Select(kv => kv.Key + "\t" + kv.Value)));
        }

        public bool GetSystemInfo(out PlayerSystemInfo info)
        {
            info = null;
            var lines = GetLines("/driver/sysinfo");
            if (lines == null) return false;
            var d = lines.Select(l => l.Split(new[] { '\t' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
            string v;
            info = new PlayerSystemInfo
            {
                FactoryInfo = new PlayerSystemInfo.Factory
                {
                    SerialNumber = d.TryGetValue("serial", out v) ? v : string.Empty,
                    FactoryDefaults = d.TryGetValue("factoryDefaults", out v) ? v.Split(',') : new string[0]
                },
                FirmwareInfo = new PlayerSystemInfo.Firmware { FirmwareVersion = d.TryGetValue("firmware", out v) ? v : string.Empty },
                ModelInfo = new PlayerSystemInfo.Model { PCB = d.TryGetValue("pcb", out v) ? v : string.Empty, PCBRevision = d.TryGetValue("pcbRevision", out v) ? v : string.Empty }
            };
            return true;
        }
    }
}
