/*
 * Shows an alert with one action label, "OK" unless given, plus a fixed no-connection alert.
 */
using System.Threading.Tasks;

namespace ElneTia.Client.Interfaces
{
    public interface IAlertService
    {
        Task AlertAsync(string title, string message, string actionText = "OK");
        Task AlertNoInternetConnectionAsync();
    }
}
