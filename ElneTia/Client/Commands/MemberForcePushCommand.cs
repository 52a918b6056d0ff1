/*
 * Force-pushes the current member to the server. The base individual sync adapts the member into a
 * MemberModel, and this command sends it through the member service's update call, wrapped in
 * RequireValid.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Model.V2;

namespace ElneTia.Client.Commands
{
    [DataContract]
    class MemberForcePushCommand : IndividualSyncCommand<Member, int, MemberModel>
    {
        private readonly IMemberService _memberService;

        public MemberForcePushCommand(IMemberService memberService)
        {
            _memberService = memberService ?? throw new ArgumentNullException(nameof(memberService));
        }
        protected override Task<MemberModel> PushAsync(MemberModel model)
        {
            return RequireValid(() => _memberService.UpdateCurrentMemberAsync(model));
        }

   
    }
}
