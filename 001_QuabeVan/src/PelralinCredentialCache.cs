/*
 * Keeps named user-name and password pairs in a file that only the same Windows user account can
 * decrypt. Each password is encrypted on its own with DPAPI and caller-supplied entropy and stored
 * as base64, then the whole dictionary is serialized to JSON and encrypted again with DPAPI before
 * being written. The constructor loads the file or creates it empty, and AddOrUpdate and Remove
 * rewrite it after each change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace QuabeVan
{
    public class PelralinCredentialCache
    {
        private readonly string _path = null;
        private readonly Dictionary<string, Tuple<string, string>> _credentials = new Dictionary<string, Tuple<string, string>>();

        public PelralinCredentialCache(string path)
        {
            _path = path;
            Initialize();
        }

        private void Initialize()
        {
            // An unreadable file, or one encrypted for another user, makes Unprotect throw
            // CryptographicException from the constructor.
            if (File.Exists(_path))
            {
                Load();
            }
            else
            {
                Save();
            }
        }

        private void Load()
        {
            var protectedData = File.ReadAllBytes(_path);
            var credentials = ProtectedData.Unprotect(protectedData, null, DataProtectionScope.CurrentUser);
            var stringData = Encoding.UTF8.GetString(credentials);

            var loadedCredentials = JsonConvert.DeserializeObject<Dictionary<string, Tuple<string, string>>>(stringData);
            foreach (var kvp in loadedCredentials)
            {
                // Entries already in memory win; since Load runs only from the constructor, the
                // dictionary is empty then and the file's entries are all taken.
                if (!_credentials.ContainsKey(kvp.Key))
                {
                    _credentials.Add(kvp.Key, kvp.Value);
                }
            }
        }

        private void Save()
        {
            var stringData = JsonConvert.SerializeObject(_credentials);
            var encodedData = Encoding.UTF8.GetBytes(stringData);
            var protectedData = ProtectedData.Protect(encodedData, null, DataProtectionScope.CurrentUser);

            File.WriteAllBytes(_path, protectedData);
        }

        public void AddOrUpdate(string key, NetworkCredential nc, byte[] entropy)
        {
            // GetCredential must be given the same entropy bytes, or Unprotect throws
            // CryptographicException.
            var encodedPassword = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(nc.Password), entropy, DataProtectionScope.CurrentUser));

            if (_credentials.ContainsKey(key))
            {
                _credentials[key] = new Tuple<string, string>(nc.UserName, encodedPassword);
            }
            else
            {
                _credentials.Add(key, new Tuple<string, string>(nc.UserName, encodedPassword));
            }

            Save();
        }

        public void Remove(string key)
        {
            if (_credentials.ContainsKey(key))
            {
                _credentials.Remove(key);
                Save();
            }
        }

        public void Clear()
        {
            // Memory only; the file keeps the old entries until the next AddOrUpdate or Remove
            // saves.
            _credentials.Clear();
        }

        public NetworkCredential GetCredential(string key, byte[] entropy)
        {
            if (!_credentials.ContainsKey(key))
            {
                // Unknown keys give null rather than throwing.
                return null;
            }

            var stringData = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(_credentials[key].Item2), entropy, DataProtectionScope.CurrentUser));

            return new NetworkCredential(_credentials[key].Item1, stringData);
        }
    }
}
