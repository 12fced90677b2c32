using System;
using System.Security.Cryptography;
using System.Text;

namespace ZennoLix.Panda
{
    /// <summary>An id that stays the same for one machine: a GUID made from the hash of its name.</summary>
    public sealed class MachineId
    {
        private static readonly Lazy<MachineId> c_Instance = new Lazy<MachineId>(() => new MachineId());

        public static MachineId GetInstance() { return c_Instance.Value; }

        public string Id { get; private set; }

        private MachineId()
        {
            using (var md5 = MD5.Create())
                Id = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()))).ToString();
        }
    }
}
