/*
 * Saves, finds and deletes accounts, each filed under a service identifier string.
 */
using System.Collections.Generic;

namespace ElneTia.Client.Interfaces
{
    public interface IAccountStore
    {
        void Delete(IAccount account, string serviceId);
        IEnumerable<IAccount> FindAccounts(string serviceId);
        void Save(IAccount account, string serviceId);
    }
}
