/*
 * Holds the current member and reports changes through an observable. It also covers sign-in,
 * logout, shutdown, synchronization and saving credentials, and it pushes member updates and
 * returns the updated model.
 */
using System;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Model.V2;

namespace ElneTia.Client.Interfaces
{
    public interface IMemberService
    {
        Member CurrentMember { get; }

        IObservable<Member> CurrentMemberChanged { get; }

        Task<AuthenticationResult> AuthenticateAsync(string username, string password);

        void Logout();

        void OnShutdown();

        Task Synchronize(Member member);

        void SaveCredentials(Member member, string password);

        Task LogoutIfAuthenticationCheckFails();

        Task<MemberModel> UpdateCurrentMemberAsync(MemberModel model);
        
    }
}
