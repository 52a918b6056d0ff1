/*
 * Asks a question with cancel and affirmative labels, "No" and "Yes" by default, and returns a
 * boolean answer.
 */
using System.Threading.Tasks;

namespace ElneTia.Client.Interfaces
{
    public interface IConfirmationService
    {
        Task<bool> ConfirmAsync(string title, string message, string cancelText = "No", string affirmativeText = "Yes");
    }
}
