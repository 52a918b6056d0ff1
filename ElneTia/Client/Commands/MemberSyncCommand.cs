/*
 * Synchronizes a single member through the member service, wrapped in RequireValid. Both the
 * service and the member must be given at construction, and a null for either throws immediately
 * rather than at execution.
 */
using System;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Commands
{
    class MemberSyncCommand : Command
    {
        private readonly IMemberService _memberService;
        private readonly Member _member;

        public MemberSyncCommand(IMemberService memberService, Member member)
        {
            _memberService = memberService ?? throw new ArgumentNullException(nameof(memberService));
            _member = member ?? throw new ArgumentNullException(nameof(member));
        }

        protected override Task ExecuteInternalAsync()
        {
            return RequireValid(() => _memberService.Synchronize(_member));
        }
    }
}
