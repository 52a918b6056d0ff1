using System;
using System.Threading.Tasks;
using ElneTia.Client.Domain;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Proposes FTP changes and saves the accepted value.
    /// </summary>
    public interface IFtpRecommendationService
    {
        /// <summary>
        /// Proposes an FTP change. The promise returns the result (Accept, Discard, Ignore) and the FTP if
        /// the user selected Accept or Discard. The second item is null if the user selects Ignore.
        /// </summary>
        Task<Tuple<ProposeFtpChangeResult, int?>> ProposeFtpChangeAsync(int current, int recommendation, bool showDiscardButton);

        /// <summary>
        /// Save FTP to member as derived from FTP Test.
        /// </summary>
        /// <param name="member">The member to save to.</param>
        /// <param name="newFtp">The new FTP.</param>
        Task SaveFtp(Member member, int newFtp);
    }
}
