/*
 * Keeps the client's settings per Windows user under an HKEY_CURRENT_USER key and reads them back
 * with fallbacks. TSAClientSettings holds the values and their defaults. LoadConfiguration starts
 * from those defaults and replaces each one only with a readable, valid stored value.
 * SaveConfiguration writes every value and encrypts the password with DPAPI. Registry errors are
 * swallowed on both paths, so a failed load yields defaults and a failed save is silent.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace TimeStampClient
{
    // TIMESTAMP CLIENT FOR DOTNET FRAMEWORK
    public class TSAClientSettings
    {
        public bool RequiresAuthentication = false;
        public bool RequiresPolicyOid = false;
        public bool IncludeNonce = false;
        public string TsaUrl = "https://timestamp.example/tsa/get.aspx";
        public string Username = String.Empty;
        public string Password = String.Empty;
        public string PolicyOid = "1.3.6.1.4.1.13762.3";
        public bool RequestCert = true;
        /// <summary>
        /// Index into the form's hash list (SHA1, SHA256, SHA384, SHA512), so the default 1 selects
        /// SHA256. Loading accepts only 0 to 3.
        /// </summary>
        public int HashAlgorithm = 1;
        public int TimeoutSeconds = 30;
        public int ParallelRequests = 1;
    }

    public class Settings
    {
        private static string CompanyName = "Example Software";
        private static string ProductName = "TSA Verifier";

        private static string KeyPath
        {
            get { return "Software\\" + CompanyName + "\\" + ProductName; }
        }

        /// <summary>
        /// Returns def when the value is missing or cannot be read; any stored type is turned into
        /// text.
        /// </summary>
        private static string ReadString(RegistryKey key, string name, string def)
        {
            try { object v = key.GetValue(name); return v == null ? def : v.ToString(); }
            catch { return def; }
        }

        /// <summary>
        /// Decrypts the password that SaveConfiguration stored. A password stored as text before is
        /// read as it is, and is encrypted at the next save.
        /// </summary>
        private static string ReadPassword(RegistryKey key, string def)
        {
            try
            {
                byte[] v = key.GetValue("Password") as byte[];
                // A byte array is decrypted for the current Windows user, and a value stored as
                // text falls back to ReadString. A failed decryption, such as data written under
                // another account, returns def instead of throwing.
                return v == null ? ReadString(key, "Password", def) : Encoding.UTF8.GetString(ProtectedData.Unprotect(v, null, DataProtectionScope.CurrentUser));
            }
            catch { return def; }
        }

        /// <summary>
        /// SetValue stores a bool as its text, True or False, which TryParse reads back. Any other
        /// content yields def.
        /// </summary>
        private static bool ReadBool(RegistryKey key, string name, bool def)
        {
            try
            {
                object v = key.GetValue(name);
                if (v == null)
                    return def;
                bool b;
                return Boolean.TryParse(v.ToString(), out b) ? b : def;
            }
            catch { return def; }
        }

        /// <summary>
        /// An out-of-range value is replaced by def, not clamped. For example, a stored
        /// ParallelRequests of 100 with a maximum of 64 loads as the default 1.
        /// </summary>
        private static int ReadInt(RegistryKey key, string name, int def, int min, int max)
        {
            try
            {
                object v = key.GetValue(name);
                int i;
                if (v != null && Int32.TryParse(v.ToString(), out i) && i >= min && i <= max)
                    return i;
            }
            catch { }
            return def;
        }

        /// <summary>
        /// Each value fails on its own, so one rejected write does not stop the rest.
        /// </summary>
        private static void Write(RegistryKey key, string name, object value)
        {
            try { key.SetValue(name, value); }
            catch { }
        }

        public static void SaveConfiguration(TSAClientSettings settings)
        {
            try
            {
                // CreateSubKey opens the key or creates it, so the first save needs no setup.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
                {
                    if (key == null)
                        return;
                    Write(key, "TsaUrl", settings.TsaUrl);
                    Write(key, "RequiresAuthentication", settings.RequiresAuthentication);
                    Write(key, "Username", settings.Username);
                    // The password is kept encrypted for this Windows user (DPAPI), not as text.
                    Write(key, "Password", ProtectedData.Protect(Encoding.UTF8.GetBytes(settings.Password), null, DataProtectionScope.CurrentUser));
                    Write(key, "RequiresPolicyOid", settings.RequiresPolicyOid);
                    Write(key, "PolicyOid", settings.PolicyOid);
                    Write(key, "IncludeNonce", settings.IncludeNonce);
                    Write(key, "RequestCert", settings.RequestCert);
                    Write(key, "HashAlgorithm", settings.HashAlgorithm);
                    Write(key, "TimeoutSeconds", settings.TimeoutSeconds);
                    Write(key, "ParallelRequests", settings.ParallelRequests);
                }
            }
            catch { }
        }

        public static TSAClientSettings LoadConfiguration()
        {
            TSAClientSettings settings = new TSAClientSettings();
            try
            {
                // OpenSubKey returns null when nothing was saved yet, and the defaults are then
                // returned unchanged.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
                {
                    if (key == null)
                        return settings;
                    // Each read passes the current default as its fallback, so an absent or
                    // invalid value keeps that default.
                    settings.TsaUrl = ReadString(key, "TsaUrl", settings.TsaUrl);
                    settings.RequiresAuthentication = ReadBool(key, "RequiresAuthentication", settings.RequiresAuthentication);
                    settings.Username = ReadString(key, "Username", settings.Username);
                    settings.Password = ReadPassword(key, settings.Password);
                    settings.RequiresPolicyOid = ReadBool(key, "RequiresPolicyOid", settings.RequiresPolicyOid);
                    settings.PolicyOid = ReadString(key, "PolicyOid", settings.PolicyOid);
                    settings.IncludeNonce = ReadBool(key, "IncludeNonce", settings.IncludeNonce);
                    settings.RequestCert = ReadBool(key, "RequestCert", settings.RequestCert);
                    settings.HashAlgorithm = ReadInt(key, "HashAlgorithm", settings.HashAlgorithm, 0, 3);
                    settings.TimeoutSeconds = ReadInt(key, "TimeoutSeconds", settings.TimeoutSeconds, 1, 600);
                    settings.ParallelRequests = ReadInt(key, "ParallelRequests", settings.ParallelRequests, 1, 64);
                }
            }
            catch { }
            return settings;
        }
    }
}
