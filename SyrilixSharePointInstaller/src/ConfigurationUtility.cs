/*
 * Reads and writes installer settings in the Windows registry under HKEY_LOCAL_MACHINE. Writes go
 * through the managed Registry class to a subkey built from a fixed root plus the application
 * name, storing the value's ToString text. Reads call the native Advapi32 functions so a caller
 * can pick the 64-bit or 32-bit registry view. GetRegKey64 and GetRegKey32 pass that choice to a
 * shared helper, which opens the key, asks for the value's size, allocates unmanaged memory, reads
 * the value into it and releases both in a finally block.
 */
using Microsoft.Win32;
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows.Forms;

namespace Syrilix.SharePointInstaller
{
    public static class ConfigurationUtility
    {
        #region Members

        /// <summary>
        /// Values follow the Windows key access rights; Win64Key and Win32Key choose the registry
        /// view and are ORed with QueryValue when a key is opened.
        /// </summary>
        [Flags]
        enum RegistryAccess
        {
            QueryValue = 0x0001,
            SetValue = 0x0002,
            CreateSubKey = 0x0004,
            EnumerateSubKeys = 0x0008,
            Notify = 0x0010,
            CreateLink = 0x0020,
            Win64Key = 0x0100,
            Win32Key = 0x0200,
            WOW64_Res = 0x300,

            Read = 0x20019,
            Write = 0x20006,
            Execute = 0x20019,
            AllAccess = 0xF003F
        }


        private static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        private const string ROOT_REGISTRY_KEY = "Software\\Syrilix GmbH\\";
        private static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001L);


        [System.Runtime.InteropServices.DllImport("Advapi32.dll", EntryPoint = "RegOpenKeyEx")]
        private static extern uint RegOpenKeyEx(
            UIntPtr hKey,
            string lpSubKey,
            uint ulOptions,
            int samDesired,
            out UIntPtr phkResult);

        [System.Runtime.InteropServices.DllImport("Advapi32.dll", EntryPoint = "RegCloseKey")]
        private static extern uint RegCloseKey(UIntPtr hKey);

        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx")]
        static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, int lpReserved, ref RegistryValueKind lpType, IntPtr data, ref int dataSize);
        #endregion

        #region Configuration-Settings

        public static void SetConfigurationSetting<T>(string application, string name, T value)
        {
            // For application "Setup" this gives HKEY_LOCAL_MACHINE\Software\Syrilix GmbH\Setup;
            // Registry.SetValue creates the key if it is missing.
            string key = @"HKEY_LOCAL_MACHINE\" + ROOT_REGISTRY_KEY + application;

            Registry.SetValue(key, name, value.ToString());
        }

        #endregion

        public static object GetRegKey64(string inKeyName, string inPropertyName)
        {
            return GetRegKey(inKeyName, RegistryAccess.Win64Key, inPropertyName);
        }

        public static object GetRegKey32(string inKeyName, string inPropertyName)
        {
            return GetRegKey(inKeyName, RegistryAccess.Win32Key, inPropertyName);
        }

        private static object GetRegKey(string inKeyName, RegistryAccess access, string inPropertyName)
        {
            UIntPtr hKey = UIntPtr.Zero;
            IntPtr data = IntPtr.Zero;
            try
            {
                // Any nonzero status, such as a missing key, makes the method return null.
                if (RegOpenKeyEx(HKEY_LOCAL_MACHINE, inKeyName, 0, (int)RegistryAccess.QueryValue | (int)access, out hKey) != 0)
                {
                    return null;
                }
                RegistryValueKind lpType = RegistryValueKind.Unknown;
                int dataSize = 0;
                // Passing a null buffer makes the API report only the type and the needed byte
                // count in dataSize.
                if (RegQueryValueEx(hKey, inPropertyName, 0, ref lpType, IntPtr.Zero, ref dataSize) != 0)
                {
                    return null;
                }

                // The buffer is sized from that count so the second query can fill it.
                data = Marshal.AllocHGlobal(dataSize);
                if (RegQueryValueEx(hKey, inPropertyName, 0, ref lpType, data, ref dataSize) != 0)
                {
                    return null;
                }

                switch (lpType)
                {
                    case RegistryValueKind.String:
                        // The import uses the default ANSI character set, so string data arrives
                        // as ANSI text.
                        return Marshal.PtrToStringAnsi(data);
                    case RegistryValueKind.DWord:
                        return Marshal.ReadInt32(data);
                    case RegistryValueKind.QWord:
                        return Marshal.ReadInt64(data);
                }
            }
            finally
            {
                // This runs on every return, including the early null returns.
                if (data != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(data);
                }
                if (hKey != UIntPtr.Zero)
                {
                    RegCloseKey(hKey);
                }
            }
            // Types the switch does not handle, such as MultiString or Binary, return null.
            return null;
        }
    }
}
