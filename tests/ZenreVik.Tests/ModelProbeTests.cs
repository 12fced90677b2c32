using System;
using System.IO;
using Xunit;
using Xunit.Abstractions;

namespace ZenreVik.Tests
{
    public class ModelProbeTests
    {
        private readonly ITestOutputHelper _out;
        public ModelProbeTests(ITestOutputHelper o) { _out = o; }

        [Fact]
        public void Probe()
        {
            _out.WriteLine("entry=" + System.Reflection.Assembly.GetEntryAssembly());
            _out.WriteLine("local=" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            try { var s = ZennoLix.Sign.Manager.Settings.GetInstance(); _out.WriteLine("tmp=" + s.TmpPath + " data=" + s.DataDir + " startup=" + s.ApplicationStartupPath); }
            catch (Exception e) { _out.WriteLine("settings: " + e); }
            try { _out.WriteLine("types=" + ZennoLix.Sign.Model.Playloops.Playloop.GetItemTypes().Count); }
            catch (Exception e) { _out.WriteLine("types: " + e); }
        }
    }
}
