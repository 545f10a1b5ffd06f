/*
 * Static helpers that read the Windows build number and read or write integer and string values
 * under HKEY_CURRENT_USER. When a key or value is missing, the read helpers return -1 or an empty
 * string rather than throwing.
 */
using System;
using Microsoft.Win32;
using System.Security.Principal;

namespace Helper
{
    static class Tools
    {
        public static bool IsWin11OrAbove()
        {
            // When the value is absent, Registry.GetValue returns the default "";
            // Convert.ToInt32("") then throws and the catch returns false. A build of "22631"
            // gives true and "19045" gives false.
            string s_keyName = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion";
            var currentBuild = Registry.GetValue(s_keyName, "CurrentBuildNumber", "").ToString();
            try
            {
                if (Convert.ToInt32(currentBuild) >= 22000)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        public static int GetRegistryDataInt(string lpSubKey, string lpValueName)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(lpSubKey);

            if (key != null)
            {
                var value = key.GetValue(lpValueName);
                key.Close();
                // -1 stands for a missing key or value, so a stored -1 cannot be told apart from
                // one that is absent.
                if (value == null)
                {
                    return -1;
                }
                return Convert.ToInt32(value);
            }
            else
            {
                return -1;
            }

        }

        public static int SetRegistryDataInt(string lpSubKey, string lpValueName, object data)
        {
            // Opens the key as writable and creates it when it is absent; the value is always
            // written as a DWORD. Returns 0 after writing, and -1 only when the key cannot be
            // created.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(lpSubKey, true);

            if (key != null)
            {
                key.SetValue(lpValueName, data, RegistryValueKind.DWord);
            }
            else
            {
                key = Registry.CurrentUser.CreateSubKey(lpSubKey, true);
                if (key != null)
                {
                    key.SetValue(lpValueName, data, RegistryValueKind.DWord);
                }
                else
                {
                    return -1;
                }
            }
            key.Close();
            return 0;
        }

        public static string GetRegistryDataString(string lpSubKey, string lpValueName)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(lpSubKey);

            if (key != null)
            {
                var value = key.GetValue(lpValueName);
                key.Close();
                if (value == null)
                {
                    return "";
                }
                return value.ToString();
            }
            else
            {
                return "";
            }

        }
    }
}
