/*
 * Reads and updates the member profile on the v2 members resource. Email and password changes are
 * posted to separate v1 resources.
 */
using System;
using System.Threading.Tasks;
using ElneTia.Client.Interfaces;
using ElneTia.Model;
using ElneTia.Model.V2;

namespace ElneTia.Client.Api
{
    public class Members
    {
        private readonly IHttpClient _client;

        public Members(IHttpClient client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        public async Task<MemberModel> GetAsync(bool isLogin = false)
        {
            // The bool is formatted into the query as "True" or "False", e.g.
            // "v2/members/?isLogin=False" by default.
            return await _client.GetAsync<MemberModel>($"v2/members/?isLogin={isLogin}").ConfigureAwait(false);
        }

        public async Task<MemberModel> PutAsync(MemberModel model)
        {
            return await _client.PutAsync<MemberModel, MemberModel>("v2/members", model).ConfigureAwait(false);
        }

        public async Task<ChangeEmailResultModel> ChangeEmail(string newEmail)
        {
            // The new address is sent as the whole request body.
            return await _client.PostAsync<string, ChangeEmailResultModel>("v1/emailchange", newEmail);
        }

        public async Task<bool> ChangePassword(string currentPassword, string newPassword)
        {
            // Both passwords travel in one ChangePasswordModel, and the server's bool reply is
            // returned as is.
            return await _client.PostAsync<ChangePasswordModel, bool>("v1/passwordchange", new ChangePasswordModel { CurrentPassword = currentPassword, NewPassword = newPassword });
        }
    }
}
