/*
 * Asks the user about an FTP recommendation and lets callers await the answer, and separately
 * stores a new FTP value. ProposeFtpChangeAsync bridges the model's Done stream to a task through
 * a TaskCompletionSource. SaveFtp writes the value to the domain member and to the cached editable
 * member model, saving only on change.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Desktop.Models;
using ElneTia.Utilities;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Domain;
using ElneTia.Client.Desktop.ViewModels.Notifications;

namespace ElneTia.Client.Desktop.Services
{
    public class DesktopFtpRecommendationService: IFtpRecommendationService
    {
        private readonly IPresentModel<FtpRecommendationModel> _presentation;
        private readonly MemberModelCache _cache;
        private readonly IMemberModelService _memberModelService;

        public DesktopFtpRecommendationService(IPresentModel<FtpRecommendationModel> presentation, MemberModelCache cache, IMemberModelService memberModelService)
        {
            _presentation = presentation;
            _cache = cache;
            _memberModelService = memberModelService;
        }

        public async Task<Tuple<ProposeFtpChangeResult, int?>> ProposeFtpChangeAsync(int current, int recommendation, bool showDiscardButton)
        {
            var model = new FtpRecommendationModel(current, recommendation, showDiscardButton);
            var tcs = new TaskCompletionSource<Tuple<ProposeFtpChangeResult, int?>>();
            // The subscription is made before Show, so an answer cannot be missed; FirstAsync
            // takes one value, so SetResult is never called twice, which would throw.
            model.Done.FirstAsync().Subscribe(accept =>
            {
                // The Done payload is ignored; the result and the possibly null UpdatedFtp are
                // read from the model at that moment.
                tcs.SetResult(Tuple.Create(model.ProposeFtpChangeResult, model.UpdatedFtp));
            });
            using (EnterExitLoggingUtil.LogEnterAndExit(this, "ProposeFtpChangeAsync Show"))
                _presentation.Show(model);
            // This logging scope spans the wait, so its exit entry marks when the user answered.
            using (EnterExitLoggingUtil.LogEnterAndExit(this, "ProposeFtpChangeAsync await"))
                return await tcs.Task;
        }

        public async Task SaveFtp(Member member, int newFtp)
        {
            if (!Calculations.IsFtpValid(newFtp))
            {
                // Invalid values are only logged; neither the member nor the model changes, and
                // the task completes normally.
                TrackingLastFileLogger.Log($"Ignoring new FTP {newFtp} because it is invalid.", GetType().Name, false);
            }
            else
            {
                member.Ftp = newFtp;
                var memberModel = _cache.Editable;
                // The save is skipped when nothing changed, e.g. a model Ftp of 250 with newFtp
                // 250 gives no Save call, though member.Ftp is still assigned.
                if (memberModel.Ftp != newFtp)
                {
                    memberModel.Ftp = newFtp;
                    await _memberModelService.Save(memberModel);
                }
            }
        }
    }
}
