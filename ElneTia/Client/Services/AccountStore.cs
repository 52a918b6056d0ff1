/*
 * Keeps accounts per service in one JSON file, reading the whole file on every call and rewriting
 * it on every change. Change does the read, edit and write as one step under a lock, so a Save and
 * a Delete made at the same time through one store don't lose each other's edits. FindAccounts
 * takes the same lock and returns a copied array.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElneTia.Client.Interfaces;
using Newtonsoft.Json;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// Stands in for the OS credential store: accounts.json in the data directory holds each service's
    /// accounts, by user name, with their properties (in plain text). Cookies are not kept.
    /// </summary>
    public class AccountStore : IAccountStore
    {
        private readonly object _lock = new object();
        private readonly string _path;

        public AccountStore(string dataDirectory)
        {
            _path = Path.Combine(dataDirectory, "accounts.json");
        }

        /// <summary>
        /// A missing file reads as no services at all, so the first Save creates it.
        /// </summary>
        private Dictionary<string, Dictionary<string, IDictionary<string, string>>> Read() =>
            File.Exists(_path)
                ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, IDictionary<string, string>>>>(File.ReadAllText(_path))
                : new Dictionary<string, Dictionary<string, IDictionary<string, string>>>();

        private void Change(string serviceId, System.Action<Dictionary<string, IDictionary<string, string>>> change)
        {
            lock (_lock)
            {
                var services = Read();
                // An unknown service gets an empty entry before the change runs, so even a Delete
                // for it writes that empty entry to the file.
                if (!services.TryGetValue(serviceId, out var accounts))
                    services[serviceId] = accounts = new Dictionary<string, IDictionary<string, string>>();
                change(accounts);
                // The data directory may not exist yet on the first write.
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, JsonConvert.SerializeObject(services));
            }
        }

        public void Delete(IAccount account, string serviceId) => Change(serviceId, accounts => accounts.Remove(account.Username));

        public IEnumerable<IAccount> FindAccounts(string serviceId)
        {
            lock (_lock)
            {
                return Read().TryGetValue(serviceId, out var accounts)
                    ? accounts.Select(a => (IAccount)new Account {Username = a.Key, Properties = a.Value}).ToArray()
                    : new IAccount[0];
            }
        }

        /// <summary>
        /// A user name that is already stored has its properties replaced, not added a second time.
        /// </summary>
        public void Save(IAccount account, string serviceId) => Change(serviceId, accounts => accounts[account.Username] = account.Properties);
    }
}
