/*
 * Builds a throwaway firmware zip and checks which model names
 * CommonAPIs.GetFirmwareCompatibleListByTag reads from it under the tag "model". The first package
 * writes the key as MODEL, so the test expects the tag lookup to ignore case, and it expects the
 * other line, "version", to be skipped.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using ZennoLix.Sign.Utility;

namespace ZenreVik.Tests
{
    /// <summary>
    /// Help > Firmware update: FirmwareUpdateDialog offers the players whose model the package's
    /// compatibility_list names (CommonAPIs.GetFirmwareCompatibleListByTag, key "model"); with no list, all.
    /// </summary>
    public class AppFirmwareTests
    {
        /// <summary>
        /// Writes firmware.bin and, unless compatibilityList is null, a compatibility_list file
        /// into dir/src/fw, then zips dir/src recursively into dir/firmware.zip. The zip sits
        /// outside src, so it never packs itself, and its entries sit under a fw folder.
        /// </summary>
        static string _package(string dir, string compatibilityList)
        {
            var src = Path.Combine(dir, "src", "fw");
            Directory.CreateDirectory(src);
            File.WriteAllText(Path.Combine(src, "firmware.bin"), "image");
            if (compatibilityList != null)
                File.WriteAllText(Path.Combine(src, "compatibility_list"), compatibilityList);

            var zip = Path.Combine(dir, "firmware.zip");
            new FastZip().CreateZip(zip, Path.Combine(dir, "src"), true, null);
            return zip;
        }

        [Fact]
        public void Package_NamesItsCompatibleModels()
        {
            // A random folder under the temp path keeps runs apart; it is not deleted afterwards.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var zip = _package(dir, "version=\"2.1\"\nMODEL=\"EchoP1,EchoG2\"\n");

            // The third argument is the folder the package is unpacked into, kept apart from the
            // source folder.
            var models = CommonAPIs.GetFirmwareCompatibleListByTag(new Uri(zip), "model", Path.Combine(dir, "unzip"));

            // The quoted, comma-separated value must come back split, unquoted and in its original
            // order.
            Assert.Equal(new[] { "EchoP1", "EchoG2" }, models);
        }

        [Fact]
        public void PackageWithoutList_GivesNoModels()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var zip = _package(dir, null);

            // A package without a list must give an empty collection; Assert.Empty would throw on
            // null.
            Assert.Empty(CommonAPIs.GetFirmwareCompatibleListByTag(new Uri(zip), "model", Path.Combine(dir, "unzip")));
        }
    }
}
