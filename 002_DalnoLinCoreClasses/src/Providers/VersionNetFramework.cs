/*
 * Reports the installed .NET Framework versions as text, read straight from HKEY_LOCAL_MACHINE
 * keys. Each registry method returns a French message when its root key is absent.
 * GetVersionDicription instead describes the runtime of the running process.
 */
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Text;

namespace DalnoLin.Core.Classes.Providers.DA
{
    /// <summary>
    /// Versions du .NET Framework lues dans les clés d'installation du registre.
    /// </summary>
    public static class VersionNetFramework
    {
        private const string NdpKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";

        public static string GetVersionDicription()
        {
            return RuntimeInformation.FrameworkDescription;
        }

        public static string GetVersionFromRegistry()
        {
            StringBuilder _builder = new StringBuilder();
            using (RegistryKey _ndpKey = Registry.LocalMachine.OpenSubKey(NdpKey))
            {
                if (_ndpKey == null)
                {
                    return "Clé NDP introuvable";
                }
                // Only subkeys whose names start with a lowercase v are treated as versions.
                foreach (string _versionKeyName in _ndpKey.GetSubKeyNames())
                {
                    if (!_versionKeyName.StartsWith("v"))
                    {
                        continue;
                    }
                    using (RegistryKey _versionKey = _ndpKey.OpenSubKey(_versionKeyName))
                    {
                        // Missing values print as empty strings, so a key without them yields its
                        // name, two spaces and SP.
                        _builder.AppendLine(_versionKeyName + " " + _versionKey?.GetValue("Version", "") + " SP" + _versionKey?.GetValue("SP", ""));
                    }
                }
            }
            return _builder.ToString();
        }

        public static string Get45or451FromRegistry()
        {
            using (RegistryKey _ndpKey = Registry.LocalMachine.OpenSubKey(NdpKey + @"v4\Full\"))
            {
                // A missing v4\Full key and a missing Release value both give null here.
                object _release = _ndpKey?.GetValue("Release");
                if (_release == null)
                {
                    return "Version 4.5 ou supérieure introuvable";
                }
                // The value is cast to int, so a Release stored as anything but a DWORD throws
                // InvalidCastException.
                int _releaseKey = (int)_release;
                // Thresholds run from highest down and the first one reached wins. A Release of
                // 461814 fails 528040 but passes 461808, giving 4.7.2. Anything under 378675 reads
                // as 4.5.
                if (_releaseKey >= 528040) return "4.8 ou supérieure";
                if (_releaseKey >= 461808) return "4.7.2";
                if (_releaseKey >= 461308) return "4.7.1";
                if (_releaseKey >= 460798) return "4.7";
                if (_releaseKey >= 394802) return "4.6.2";
                if (_releaseKey >= 394254) return "4.6.1";
                if (_releaseKey >= 393295) return "4.6";
                if (_releaseKey >= 379893) return "4.5.2";
                if (_releaseKey >= 378675) return "4.5.1";
                return "4.5";
            }
        }

        public static string GetUpdateHistory()
        {
            StringBuilder _builder = new StringBuilder();
            // The path is opened literally, so a system without this Wow6432Node key gets the
            // not-found text.
            using (RegistryKey _updatesKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Updates"))
            {
                if (_updatesKey == null)
                {
                    return "Historique introuvable";
                }
                foreach (string _productName in _updatesKey.GetSubKeyNames())
                {
                    if (!_productName.Contains(".NET Framework"))
                    {
                        continue;
                    }
                    _builder.AppendLine(_productName);
                    using (RegistryKey _productKey = _updatesKey.OpenSubKey(_productName))
                    {
                        // Each update subkey is listed under its product, indented by two spaces.
                        // A product key that fails to open lists nothing.
                        foreach (string _kbName in _productKey?.GetSubKeyNames() ?? new string[0])
                        {
                            _builder.AppendLine("  " + _kbName);
                        }
                    }
                }
            }
            return _builder.ToString();
        }
    }
}
