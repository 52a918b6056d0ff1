/*
 * Converts members in both directions between the V2 API model and the client domain entity. In
 * the model-to-entity direction it also synchronises the avatar. When the URL changes, it
 * downloads the image with retries and stores it under a new file id. It then records the new URL,
 * publishes an AvatarChangedEvent and deletes the previous file in the background. The
 * entity-to-model direction copies plain fields only, without avatar or time zone. The bus and the
 * HTTP client are required, and null arguments throw.
 */
namespace ElneTia.Client.Api.Adapters.V2
{
    using System;
    using System.Threading.Tasks;
    using Domain;
    using Interfaces;
    using Interfaces.Events;
    using ElneTia.Extensions;
    using ElneTia.Interfaces;
    using ElneTia.Model.V2;
    using ElneTia.Adapter;

    public class MemberAdapter : SyncAdapter<Member, MemberModel>
    {
        public MemberAdapter(IAccessor accessor, IMessageBus bus, IHttpGetClient httpClient)
            : base(accessor)
        {
            this.Bus = bus ?? throw new ArgumentNullException(nameof(bus));
            this.HttpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        public IMessageBus Bus { get; }

        public IHttpGetClient HttpClient { get; }

        protected override Task Adapt(MemberModel model, Member entity)
        {
            entity.Id = model.Id;
            entity.Email = model.Email;
            entity.FirstName = model.FirstName;
            entity.Ftp = model.Ftp;
            entity.IsCadenceTriggeringPermitted = model.IsCadenceTriggeringPermitted;
            entity.IsMale = model.IsMale;
            entity.IsMetric = model.IsMetric;
            entity.IsPrivate = model.IsPrivate;
            entity.IsSoundMuted = model.IsSoundMuted;
            entity.IsWorkoutTextSoundMuted = model.IsWorkoutTextSoundMuted;
            entity.IsWorkoutTextHidden = model.IsWorkoutTextHidden;
            entity.LastName = model.LastName;
            entity.LastAppContact = model.LastAppContact;
            entity.PowerSmoothingPeriod = model.PowerSmoothingPeriod;
            entity.Roles = model.Roles;
            // The model's time zone value is kept as a serialized string. The reverse Adapt does
            // not copy it back.
            entity.TimeZoneInfoSerializedString = model.TimeZoneInfo;
            entity.TrainerId = model.TrainerId;
            entity.TrainingTypeId = model.TrainingTypeId;
            entity.Updated = model.LastUpdate;
            entity.Username = model.Username;
            entity.WeightKg = model.WeightKg;
            entity.WheelCircumference = model.WheelCircumference;

            // The returned task finishes only after the avatar handling. Awaiting Adapt can
            // therefore take as long as every download retry.
            return DownloadAvatarAsync(model, entity);
        }

        /// <summary>
        /// Entity-to-model direction. AvatarUrl, the avatar file and TimeZoneInfo are not copied to
        /// the model.
        /// </summary>
        protected override Task Adapt(Member entity, MemberModel model)
        {
            model.Id = entity.Id;
            model.Email = entity.Email;
            model.FirstName = entity.FirstName;
            model.Ftp = entity.Ftp;
            model.IsCadenceTriggeringPermitted = entity.IsCadenceTriggeringPermitted;
            model.IsMale = entity.IsMale;
            model.IsMetric = entity.IsMetric;
            model.IsPrivate = entity.IsPrivate;
            model.IsSoundMuted = entity.IsSoundMuted;
            model.IsWorkoutTextSoundMuted = entity.IsWorkoutTextSoundMuted;
            model.IsWorkoutTextHidden = entity.IsWorkoutTextHidden;
            model.LastName = entity.LastName;
            model.LastAppContact = entity.LastAppContact;
            model.PowerSmoothingPeriod = entity.PowerSmoothingPeriod;
            model.Roles = entity.Roles;
            model.TrainerId = entity.TrainerId;
            model.TrainingTypeId = entity.TrainingTypeId;
            model.LastUpdate = entity.Updated;
            model.Username = entity.Username;
            model.WeightKg = entity.WeightKg;
            model.WheelCircumference = entity.WheelCircumference;

            return Task.FromResult(true);
        }

        private async Task DownloadAvatarAsync(MemberModel model, Member member)
        {
            // Ordinal comparison. An unchanged URL, including both being null, skips any download
            // or file change.
            if (string.Equals(member.AvatarUrl, model.AvatarUrl))
                return;

            // Captured before a successful download overwrites AvatarFileId, so the previous file
            // can still be found.
            var oldFileId = member.AvatarFileId;
            if (!string.IsNullOrWhiteSpace(model.AvatarUrl))
            {
                var bytes = await this.DownloadAsync(model.AvatarUrl);
                // Null means every download attempt failed. The entity then keeps its old
                // AvatarUrl, so the differing URL triggers another attempt on the next sync.
                if (bytes != null)
                {
                    // A new GUID per change keeps the new file name distinct from the old one that
                    // is deleted below.
                    member.AvatarFileId = $"avatars:{Guid.NewGuid()}.png";
                    this.FileStore.Write(new FileId(member.AvatarFileId), bytes, true);
                    // The URL is recorded only after the file is stored, so AvatarUrl always
                    // matches the stored file.
                    member.AvatarUrl = model.AvatarUrl;
                    // Published after AvatarFileId and AvatarUrl are updated, so handlers see the
                    // new avatar.
                    this.Bus.Publish(new AvatarChangedEvent(member));
                }
            }

            // Runs whenever the URLs differed and an old file id existed, whether or not a new
            // file was stored.
            if (!string.IsNullOrWhiteSpace(oldFileId))
            {
                // The deletion runs on the thread pool and is not awaited, so Adapt's task does
                // not wait for it.
                Task.Run(() => this.FileStore.Delete(new FileId(oldFileId))).DoNotAwait();
            }
        }

        /// <summary>
        /// Makes up to five attempts: retries is checked at 0 through 4. After each failure it logs
        /// the exception and waits 3 s, so five failures add 15 s before null is returned.
        /// </summary>
        private async Task<byte[]> DownloadAsync(string url)
        {
            int retries = 0;

            while (retries++ < 5)
            {
                try
                {
                    return await this.HttpClient.GetAsync(url);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine(ex.ToString());
                    await Task.Delay(3000);
                }
            }

            return null;
        }
    }
}
