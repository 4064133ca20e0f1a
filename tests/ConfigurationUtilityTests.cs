/*
 * Checks that settings written through ConfigurationUtility can be read back from the registry's
 * 64-bit and 32-bit views, and that an absent key or value reads as null. Each test writes first,
 * flushes the key it wrote, and only then reads.
 */
using Microsoft.Win32;
using Syrilix.SharePointInstaller;
using Xunit;

namespace Ralnedor.Tests
{
    public class ConfigurationUtilityTests
    {
        // Mono keeps registry changes in memory for a few seconds; Flush writes them to the store the
        // advapi32 stand-in reads.
        static void Flush(string key)
        {
            // OpenSubKey returns null for a key that does not exist, so this must run only after a
            // write has created the key.
            using (var k = Registry.LocalMachine.OpenSubKey(key)) k.Flush();
        }

        [Fact]
        public void SettingWrittenIsReadBackFromThe64BitView()
        {
            ConfigurationUtility.SetConfigurationSetting("RoundTrip", "Count", 3);
            Flush(@"Software\Syrilix GmbH\RoundTrip");
            // The integer 3 is written, but the assertion expects the text "3" back from the
            // 64-bit read.
            Assert.Equal("3", ConfigurationUtility.GetRegKey64(@"Software\Syrilix GmbH\RoundTrip", "Count"));
        }

        [Fact]
        public void MissingKeyOrValueGivesNull()
        {
            ConfigurationUtility.SetConfigurationSetting("Present", "Name", "x");
            Flush(@"Software\Syrilix GmbH\Present");
            Assert.Null(ConfigurationUtility.GetRegKey64(@"Software\Syrilix GmbH\Absent", "Name"));
            Assert.Null(ConfigurationUtility.GetRegKey64(@"Software\Syrilix GmbH\Present", "Other"));
        }

        [Fact]
        public void The32BitViewReadsWow6432Node()
        {
            // One value name holds 32 under Wow6432Node and the QWord 64 under the plain key. The
            // two reads below therefore show which view each method used.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Syrilix GmbH\Views", "Bits", 32);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Syrilix GmbH\Views", "Bits", 64L, RegistryValueKind.QWord);
            Flush(@"Software\Wow6432Node\Syrilix GmbH\Views");
            Flush(@"Software\Syrilix GmbH\Views");
            Assert.Equal(32, ConfigurationUtility.GetRegKey32(@"Software\Syrilix GmbH\Views", "Bits"));
            Assert.Equal(64L, ConfigurationUtility.GetRegKey64(@"Software\Syrilix GmbH\Views", "Bits"));
        }
    }
}
