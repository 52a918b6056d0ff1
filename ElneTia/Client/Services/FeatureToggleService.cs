/*
 * Answers feature questions for the client: whether the signed-in member is on a fixed list of
 * user names, whether the build channel is in a given set, and two constant toggles. Both sides of
 * every name comparison are lower-cased with invariant rules, and any exception raised during a
 * check is logged and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Services
{
    public abstract class FeatureToggleService : IFeatureToggleService
    {
        private readonly FileLogWriter _logger;

        private readonly IMemberService _memberService;
        private readonly ISystemInfoProvider _systemInfoProvider;

        private readonly List<string> _specialUsers;

        public FeatureToggleService(IFileLogger logger, IMemberService memberService, ISystemInfoProvider systemInfoProvider)
        {
            if (logger == null) { throw new ArgumentNullException(nameof(logger)); }

            _logger = new FileLogWriter(logger, GetType());
            _memberService = memberService ?? throw new ArgumentNullException(nameof(memberService));
            _systemInfoProvider = systemInfoProvider ?? throw new ArgumentNullException(nameof(systemInfoProvider));
            // The user list is built once per instance and never changes afterward.
            _specialUsers = CreateSpecialUsers();
        }


        private List<string> CreateSpecialUsers()
        {
            return new List<string>
            {
                "sampleuser"
            };
        }

        public bool IsCurrentMemberSpecialUser()
        {
            // ToArray adapts the list to the params array that IsCurrentMember takes.
            return IsCurrentMember(_specialUsers.ToArray());
        }

        private bool IsInChannel(params string[] channels)
        {
            // A null channel array returns false without reading the provider's channel.
            if (channels != null)
            {
                try
                {
                    // Channels "Beta" and "DEV" with a provider channel of "dev" give true; a null
                    // provider channel throws inside the try, is logged, and gives false.
                    return channels.Select(x => x.ToLowerInvariant())
                        .Contains(_systemInfoProvider.Channel.ToLowerInvariant());
                }
                catch (Exception e)
                {
                    _logger.WriteLine($"Failed to check Channel with exception: {e}");
                }
            }

            return false;
        }

        private bool IsCurrentMember(params string[] userNames)
        {
            try
            {
                // A missing member or username leaves this null, so no non-null entry can equal it
                // and the result is false.
                var username = _memberService.CurrentMember?.Username?.ToLowerInvariant();
                // A null entry in the list throws on ToLowerInvariant, and the catch below turns
                // that into false.
                return userNames.Any(s => s.ToLowerInvariant() == username);
            }
            catch (Exception e)
            {
                _logger.WriteLine($"Failed to check CurrentMember with exception: {e}");
            }

            return false;
        }

        /// <summary>
        /// Both toggles are constants, so they ignore the member and the channel.
        /// </summary>
        public bool IsMobilePlanEnabled => true;
        public bool IsMobileVideoRideEnabled => false;
    }
}
