using System;
using Microsoft.Win32;
using Syrilix.SharePointInstaller;

// Writes a setting, reads it back from the 64-bit view, and reads a value of the 32-bit view.
class Program
{
    static void Main()
    {
        ConfigurationUtility.SetConfigurationSetting("Example", "Count", 3);
        // Mono keeps registry changes in memory for a few seconds; Flush writes them to its store now.
        Registry.LocalMachine.OpenSubKey(@"Software\Syrilix GmbH\Example").Flush();
        Console.WriteLine("64-bit view, Count: {0}", ConfigurationUtility.GetRegKey64(@"Software\Syrilix GmbH\Example", "Count"));
        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Syrilix GmbH\Example", "Bits", 32);
        Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Syrilix GmbH\Example").Flush();
        Console.WriteLine("32-bit view, Bits: {0}", ConfigurationUtility.GetRegKey32(@"Software\Syrilix GmbH\Example", "Bits"));
        Console.WriteLine("64-bit view, Bits: {0}", ConfigurationUtility.GetRegKey64(@"Software\Syrilix GmbH\Example", "Bits") ?? "(none)");
    }
}
