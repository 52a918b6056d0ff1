/*
 * Tracks the signed-in member: it restores a stored account at construction, signs in against the
 * API, reconciles the server's member with the local record and stores credentials keyed by member
 * id. Each change of the current member restarts the log partitions, publishes a roles-changed
 * event on the bus and notifies CurrentMemberChanged observers. Dependencies are resolved lazily
 * through GetDependency. Initialize runs inside the constructor, so AccountStore and
 * ApiClientContext must already be resolvable then.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ElneTia.Client.Api;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Client.WellKnown;
using ElneTia.Devices.Studio;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Interfaces.Enum;
using ElneTia.Model.V2;
using ElneTia.Shared.Services;

namespace ElneTia.Client.Services
{
    [Preserve(AllMembers = true)]
    public class MemberService : Component, IMemberService
    {
        /// <summary>
        /// Result of a member fetch: exactly one of Exception or Model is set, because each
        /// constructor rejects null.
        /// </summary>
        private class AuthenticationInfo
        {
            public AuthenticationInfo(HttpException exception)
            {
                Exception = exception ?? throw new ArgumentNullException(nameof(exception));
            }

            public AuthenticationInfo(MemberModel model)
            {
                Model = model ?? throw new ArgumentNullException(nameof(model));
            }

            public HttpException Exception { get; }

            public MemberModel Model { get; }
        }

        private IAccountStore _accountStore;

        private ISyncAdapter<Member, MemberModel> _adapter;

        private ApiClientContext _apiClientContext;

        private Member _currentMember;

        /// <summary>
        /// Backs CurrentMemberChanged; every change of CurrentMember is pushed here after the bus
        /// event is published.
        /// </summary>
        private readonly ISubject<Member> _currentMemberChanged = new Subject<Member>();

        public MemberService(IAccessor accessor) : base(accessor)
        {
            Initialize();
        }

        /// <summary>
        /// Resolved on first use and cached; a null result is not cached, so the next access
        /// resolves it again.
        /// </summary>
        public IAccountStore AccountStore => _accountStore ?? (_accountStore = GetDependency<IAccountStore>());

        public ISyncAdapter<Member, MemberModel> Adapter => _adapter ?? (_adapter = GetDependency<ISyncAdapter<Member, MemberModel>>());

        public ApiClientContext ApiClientContext => _apiClientContext ?? (_apiClientContext = GetDependency<ApiClientContext>());

        public Member CurrentMember
        {
            get => _currentMember;
            // Acts only when the reference differs, so assigning the same instance again logs and
            // publishes nothing. Swapping one member for another writes neither the logging-out
            // nor the logging-in line, but still restarts logs and publishes.
            private set
            {
                if (!ReferenceEquals(_currentMember, value))
                {
                    if (_currentMember != null && value == null)
                    {
                        LogWriter.WriteLine($"\"{_currentMember.Username}\" logging out");
                    }
                    else if (_currentMember == null && value != null)
                    {
                        LogWriter.WriteLine($"\"{value.Username}\" logging in");
                    }

                    _currentMember = value;

                    // The partition is the member id in invariant culture, or null after logout.
                    StartNewLogs(_currentMember?.Id.ToString(CultureInfo.InvariantCulture));

                    Bus.Publish(new MemberRolesChangedEvent(_currentMember));

                    if (value != null)
                    {
                        LogWriter.WriteLine($"\"{value.Username}\" (#{value.Id}) logged in");
                    }

                    _currentMemberChanged.OnNext(_currentMember);
                }
            }
        }

        private void StartNewLogs(string partition)
        {
            Logger.StartNew(partition);

            try
            {
                // Failures in the recorder lookup or in any single recorder are logged and
                // swallowed, so one failing recorder does not stop the others or the member
                // change.
                var recorders = Accessor?.GetAll<IDeviceFileRecorder>();

                recorders?.ForEach(r =>
                {
                    try
                    {
                        r.StartNew(partition);
                    }
                    catch
                    {
                        LogWriter.WriteLine($"Error starting new supplemental log for {r?.GetType()}.");
                    }
                });
            }
            catch
            {
                LogWriter.WriteLine("Error starting new supplemental log getting IDeviceFileRecorder's.");
            }
        }

        public IObservable<Member> CurrentMemberChanged => _currentMemberChanged;

        public async Task<AuthenticationResult> AuthenticateAsync(string username, string password)
        {
            // Whitespace-only usernames are rejected, but the password is checked only for null or
            // empty.
            if (string.IsNullOrWhiteSpace(username))
            {
                throw new ArgumentNullException(nameof(username));
            }

            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException(nameof(password));
            }

            // Credentials are set before the fetch because the API call uses them; they are
            // cleared only on an HTTP error, while a null result (any other failure) leaves them
            // set.
            ApiClientContext.SetCredentials(username, password);

            var info = await FetchMember(true);

            if (info?.Exception != null)
            {
                ApiClientContext.ClearCredentials();
            }

            if (info == null)
            {
                return AuthenticationResult.Error;
            }

            if (info.Exception != null)
            {
                // 401 maps to Unauthorized, 403 to Denied, and any other status to Error.
                switch (info.Exception.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                        return AuthenticationResult.Unauthorized;
                    case HttpStatusCode.Forbidden:
                        return AuthenticationResult.Denied;
                    default:
                        return AuthenticationResult.Error;
                }
            }

            // The local record is matched by server id; a new one is created and filled from the
            // server model, while an existing one gets its username overwritten and is then
            // reconciled.
            var member = UnitOfWork.Query<Member>().FirstOrDefault(x => x.Id == info.Model.Id);
            var pushFailed = false;
            if (member == null)
            {
                await Adapter.TryAdapt(info.Model, member = UnitOfWork.Create<Member>());
            }
            else
            {
                member.Username = info.Model.Username;
                // True only when reconcile reported no change and the member is still
                // unsynchronized, e.g. a local edit whose put failed and was swallowed.
                pushFailed = !await ReconcileRemoteAndLocal(info.Model, member) && member.SynchronizationState != SynchronizationState.Synchronized;
            }

            // This marks the member synchronized even when reconcile pushed or pulled nothing. A
            // failed push leaves it unsynchronized so the local edits are pushed later.
            if (pushFailed)
            {
                UnitOfWork.Save(member);
                UnitOfWork.Commit();
            }
            else
            {
                MarkAsSyncedAndSave(member);
            }

            // Saved under the member id so a later Initialize can restore this member.
            SaveCredentials(member, password);

            CurrentMember = member;

            return AuthenticationResult.Authorized;
        }

        private void DeleteCredentials(Member member)
        {
            // Accounts are keyed by the member id string; every matching entry is deleted.
            var id = member.Id.ToString(CultureInfo.InvariantCulture);

            foreach (var account in AccountStore.FindAccounts(Strings.AccountStoreServiceId).Where(a => a.Username == id))
            {
                AccountStore.Delete(account, Strings.AccountStoreServiceId);
            }
        }

        private async Task<AuthenticationInfo> FetchMember(bool isLogin = false)
        {
            try
            {
                return new AuthenticationInfo(await ApiClientContext.Members.GetAsync(isLogin));
            }
            catch (HttpException exception)
            {
                // HTTP errors come back wrapped so the caller can map the status; any other
                // exception yields null, which AuthenticateAsync reports as Error and Synchronize
                // treats as nothing to do.
                Log(exception);

                return new AuthenticationInfo(exception);
            }
            catch (Exception exception)
            {
                Log(exception);

                return null;
            }
        }

        private void Initialize()
        {
            if (AccountStore == null)
            {
                throw new InvalidOperationException($"{nameof(IAccountStore)} is required to initialize the {nameof(MemberService)}");
            }

            // Only the first stored account is restored; with no account or no matching local
            // member, the service starts with no current member.
            var account = AccountStore.FindAccounts(Strings.AccountStoreServiceId)?.FirstOrDefault();
            if (account == null)
            {
                return;
            }

            var member = GetMember(account);
            if (member == null)
            {
                return;
            }

            var password = account.Properties["password"];
            if (ApiClientContext == null)
            {
                throw new InvalidOperationException($"{nameof(ApiClientContext)} is required to initialize the {nameof(MemberService)}");
            }

            // Credentials are set before CurrentMember and the background sync, so that sync runs
            // with them.
            ApiClientContext.SetCredentials(member.Username, password);

            CurrentMember = member;

            // Runs the sync on the thread pool without awaiting it, so construction does not wait
            // on the network.
            Task.Run(async () =>
            {
                await Synchronize(member);
            }).DoNotAwait();
        }

        private Member GetMember(IAccount account)
        {
            // try by id
            if (int.TryParse(account.Username, out var memberId))
            {
                return UnitOfWork.Query<Member>().SingleOrDefault(x => x.Id == memberId);
            }
            else
            {
                // try by username
                var member = UnitOfWork.Query<Member>().SingleOrDefault(x => x.Username == account.Username);
                if (member != null)
                {
                    account.Username = member.Id.ToString(CultureInfo.InvariantCulture);
                    AccountStore.Save(account, Strings.AccountStoreServiceId);
                }
                return member;
            }
        }

        public void Logout()
        {
            // Captured first because CurrentMember is cleared last, after the stored credentials
            // are deleted.
            var member = CurrentMember;

            ApiClientContext.ClearCredentials();

            if (member != null)
            {
                DeleteCredentials(member);
            }

            CurrentMember = null;
        }

        public void OnShutdown()
        {
            // Unlike Logout, this keeps the stored credentials, so the next Initialize restores
            // this member.
            CurrentMember = null;
        }

        /// <summary>
        /// Deletes every stored account for other member ids, then saves this one, so at most one
        /// member's credentials remain, e.g. with accounts "7" and "12", saving member 12 deletes
        /// "7" and rewrites "12".
        /// </summary>
        public void SaveCredentials(Member member, string password)
        {
            var id = member.Id.ToString(CultureInfo.InvariantCulture);

            var existingAccounts = AccountStore.FindAccounts(Strings.AccountStoreServiceId);
            if (existingAccounts != null)
            {
                foreach (var account in existingAccounts.Where(a => a.Username != id))
                {
                    AccountStore.Delete(account, Strings.AccountStoreServiceId);
                }
            }

            AccountStore.Save(new Account
            {
                Username = id,
                Properties = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"password", password}
                }
            }, Strings.AccountStoreServiceId);
        }

        private void MarkAsSyncedAndSave(Member member)
        {
            member.SynchronizationState = SynchronizationState.Synchronized;
            UnitOfWork.Save(member);
            UnitOfWork.Commit();
        }

        public async Task Synchronize(Member member)
        {
            // Any failed fetch leaves no model, and the sync is skipped.
            var memberResponse = await FetchMember(false);
            var remote = memberResponse?.Model;

            if (remote == null)
            {
                return;
            }

            // Marks the member synchronized only when something changed; otherwise its state is
            // left untouched.
            if (await ReconcileRemoteAndLocal(remote, member))
            {
                MarkAsSyncedAndSave(member);
            }
        }

        private async Task<bool> ReconcileRemoteAndLocal(MemberModel remote, Member local)
        {
            var hasChanges = false;

            // Roles are captured before any push or pull so a change from the pull can be
            // detected.
            var oldRoles = local.ParseRoles();

            // Unsynchronized local edits win: they are pushed and the server model is not applied
            // even if newer. The server model is pulled only when local is synchronized and older
            // than its LastUpdate.
            if (SynchronizationState.Synchronized != local.SynchronizationState)
            {
                var pushModel = new MemberModel();

                await Adapter.TryAdapt(local, pushModel);

                // A swallowed put failure returns false at once, skipping the role check; a
                // session-ending status throws instead.
                if (!(await PutMemberAsync(pushModel)).Item1)
                {
                    return false;
                }

                hasChanges = true;
            }
            else if (local.Updated < remote.LastUpdate)
            {
                await Adapter.TryAdapt(remote, local);

                hasChanges = true;
            }

            var newRoles = local.ParseRoles();
            // Checking containment both ways treats the role lists as equal when each holds every
            // role of the other, regardless of order.
            if (!newRoles.ContainsAll(oldRoles) || !oldRoles.ContainsAll(newRoles))
            {
                Bus.Publish(new MemberRolesChangedEvent(local));

                hasChanges = true;
            }

            return hasChanges;
        }

        public async Task LogoutIfAuthenticationCheckFails()
        {
            // The fetched member is discarded; the request is made only for its side effects, and
            // nothing is sent while offline.
            if (NetworkConnectivityService.IsConnected)
            {
                await ApiClientContext.Members.GetAsync(false);
            }
        }

        public async Task<MemberModel> UpdateCurrentMemberAsync(MemberModel model)
        {
            // On a swallowed failure this returns the unchanged input model.
            return (await PutMemberAsync(model)).Item2;
        }

        /// <summary>
        /// Item1 is false when the put failed with an error that was swallowed.
        /// </summary>
        private async Task<Tuple<bool, MemberModel>> PutMemberAsync(MemberModel model)
        {
            try
            {
                // On success the server's response replaces the model that is returned.
                model = await ApiClientContext.Members.PutAsync(model);
            }
            catch (HttpException e)
            {
                if (CurrentMember != null)
                {
                    // These statuses end the session and are rethrown. Any other HTTP error, or
                    // any error while nobody is signed in, is swallowed, and the unchanged input
                    // model is returned, flagged as not pushed.
                    if (HttpStatusCode.Forbidden == e.StatusCode || HttpStatusCode.Unauthorized == e.StatusCode || HttpStatusCode.Conflict == e.StatusCode)
                    {
                        LogWriter.WriteLine($"Logging out user due to {nameof(HttpException)} with status {e.StatusCode}", true);
                        // Logout runs before the rethrow, so the caller sees the exception with
                        // the session already cleared.
                        Logout();
                        throw;
                    }
                }

                return Tuple.Create(false, model);
            }

            return Tuple.Create(true, model);
        }
    }
}
