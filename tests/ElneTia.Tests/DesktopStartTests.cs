/*
 * Builds desktop kernels over fresh temporary data directories and offers helpers the other
 * desktop tests use: a sample-data server, sign-in, command clicks and polling waits. Its own
 * tests cover login through sync to the calendar, a restart on the same directory, and log-out.
 * They check that every screen a navigation route can show resolves from the kernel. They also
 * exercise the presentation engine's screen reuse, model replacement, sibling removal and
 * subscription routes. Waits poll a condition with a short delay up to a deadline, since view
 * models update asynchronously.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Ninject;
using ReactiveUI;
using ElneTia.Client.Desktop;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Desktop.Start;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Client.Interfaces;
using ElneTia.Client.WellKnown;
using ElneTia.Interfaces;
using ElneTia.NonPortable.Extensions;
using ElneTiaApi;
using Xunit;

namespace ElneTia.Tests
{
    [Collection("Desktop")]
    public class DesktopStartTests
    {
        /// <summary>
        /// Test screen whose Requests subject feeds the route that ScreenNavigation declares.
        /// </summary>
        public class Screen : ViewModel<string>
        {
            public Screen(IAccessor accessor) : base(accessor)
            {
            }

            public Subject<string> Requests { get; } = new Subject<string>();
        }

        public class Other : ViewModel<string>
        {
            public Other(IAccessor accessor) : base(accessor)
            {
            }
        }

        /// <summary>
        /// Navigation module bound for Screen in one test only. Its route shows an Other in the
        /// Notification region for each request, with the request string as Other's model.
        /// </summary>
        public class ScreenNavigation : NavigationModule<Screen>
        {
            public ScreenNavigation(IAccessor accessor) : base(accessor)
            {
                On(vm => vm.Requests).Show<Other>().In(RegionNames.Notification).WithModel(m => m);
            }
        }

        public static string NewDirectory()
        {
            // A new GUID per call makes the folder unique, so each kernel starts on an empty data
            // directory.
            var directory = Path.Combine(Path.GetTempPath(), "elnetia-desktop-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            return directory;
        }

        /// <summary>
        /// A desktop kernel over the data directory, as the program builds it.
        /// </summary>
        public static IKernel KernelIn(string directory, params string[] args)
        {
            // FileHelpers' root is set to the same directory before the kernel is created.
            FileHelpers.SetRoot(directory);
            // The caller's args come after a default API address and the data directory; the tests
            // append their own --apiBaseUrl after the default one.
            return DesktopKernel.Create(new DesktopCommandLineArgs(new[] {"--apiBaseUrl=http://127.0.0.1:9/", "--dataDirectory=" + directory}.Concat(args).ToArray()));
        }

        public static IKernel Kernel(params string[] args) => KernelIn(NewDirectory(), args);

        /// <summary>
        /// The stand-in server on its sample data.
        /// </summary>
        public static ApiServer Server() => new ApiServer(Path.Combine(AppContext.BaseDirectory, "sample"));

        /// <summary>
        /// The screens that a navigation module's routes show.
        /// </summary>
        private static Type[] Targets(object module)
        {
            // Reads the private _navigationPaths field of NavigationModule closed over the
            // module's base type's generic arguments. This expects the module to derive directly
            // from NavigationModule<T>. If the field is not found, GetField returns null and the
            // GetValue call throws.
            var paths = (IEnumerable)typeof(NavigationModule<>).MakeGenericType(module.GetType().BaseType.GetGenericArguments())
                .GetField("_navigationPaths", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module);
            // TargetInvokable is looked up on each path's type and then on its base type. Paths
            // without a target are skipped, and the screen type is the target's second generic
            // argument.
            return paths.Cast<object>()
                .Select(path => (path.GetType().GetProperty("TargetInvokable", BindingFlags.NonPublic | BindingFlags.Instance)
                                 ?? path.GetType().BaseType.GetProperty("TargetInvokable", BindingFlags.NonPublic | BindingFlags.Instance)).GetValue(path))
                .Where(target => target != null)
                .Select(target => target.GetType().GetGenericArguments()[1]).ToArray();
        }

        /// <summary>
        /// Signs the sample member in on the login screen shown and goes on through sync to the calendar.
        /// </summary>
        public static async Task SignIn(IPresentationEngine presentation)
        {
            // Expects exactly the login screen in ShellContent; the cast and Single throw
            // otherwise.
            var login = (LoginViewModel)presentation.ItemsInRegion(RegionNames.ShellContent).Single();
            login.Username = "rider";
            login.Password = "ride-on-1";
            await login.Login.Execute(null);
            // Valid credentials replace the login with a single sync screen.
            var sync = Assert.IsType<SyncViewModel>(Assert.Single(presentation.ItemsInRegion(RegionNames.ShellContent)));
            // Sync against the server may outlast the default wait, so this one allows 120 s.
            await WaitFor(() => sync.IsComplete, 120);
            await sync.Dismiss.Execute(null);
        }

        [Fact]
        public async Task LoginLeadsThroughSyncToTheCalendarSurvivesARestartAndLogOutShowsLoginAgain()
        {
            // Main run without arguments returns 1.
            Assert.Equal(1, Program.Main(new string[0]));
            var directory = NewDirectory();
            using (var server = Server())
            {
                var apiBaseUrl = "--apiBaseUrl=" + server.Start();
                using (var kernel = KernelIn(directory, apiBaseUrl))
                {
                    DesktopKernel.Start(kernel);
                    var presentation = kernel.Get<IPresentationEngine>();
                    var login = Assert.IsType<LoginViewModel>(Assert.Single(presentation.ItemsInRegion(RegionNames.ShellContent)));
                    Assert.False(presentation.IsPastLoginAndSync());
                    login.Username = "rider";
                    login.Password = "wrong";
                    await login.Login.Execute(null);
                    // A wrong password sets ShowInvalidUsernamePassword.
                    Assert.True(login.ShowInvalidUsernamePassword);

                    await SignIn(presentation);
                    Assert.IsType<WindowsCalendarViewModel>(Assert.Single(presentation.ItemsInRegion(RegionNames.Main)));
                    Assert.IsType<NavigationViewModel>(Assert.Single(presentation.ItemsInRegion(RegionNames.ShellContent)));
                    Assert.True(presentation.IsPastLoginAndSync());

                    // Every screen that a route shows resolves, now that a member is signed in.
                    var modules = typeof(LoginNavigation).Assembly.GetTypes()
                        .Where(t => t.Namespace == typeof(LoginNavigation).Namespace && t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && t.BaseType.IsGenericType)
                        .Concat(new[] {typeof(WorkoutRecordNavigation<WorkoutRecordViewModel>), typeof(WorkoutsTabNavigation<AllWorkoutsViewModel>)});
                    // Resolves each navigation module found, then each distinct screen type that
                    // its routes show.
                    foreach (var target in modules.SelectMany(module => Targets(kernel.Get(module))).Distinct())
                    {
                        // Only resolving is checked: the kernel must build each screen, and the
                        // result must be of that type.
                        Assert.IsAssignableFrom(target, kernel.Get(target));
                    }
                }

                // The saved account and the member row bring the member back through sync.
                using (var kernel = KernelIn(directory, apiBaseUrl))
                {
                    DesktopKernel.Start(kernel);
                    var presentation = kernel.Get<IPresentationEngine>();
                    // A second kernel over the same directory starts at sync instead of login, so
                    // the signed-in state was kept in the data directory.
                    Assert.IsType<SyncViewModel>(Assert.Single(presentation.ItemsInRegion(RegionNames.ShellContent)));

                    await kernel.Get<ProfileViewModel>().LogOut.Execute();
                    await WaitFor(() => presentation.ItemsInRegion(RegionNames.ShellContent).SingleOrDefault() is LoginViewModel);
                    // Log-out leaves no stored account under the app's service id.
                    Assert.Empty(kernel.Get<IAccountStore>().FindAccounts(Strings.AccountStoreServiceId));
                }
            }
        }

        [Fact]
        public void AddReusesOrReplacesAndRemovedScreensAreDeactivated()
        {
            using (var kernel = Kernel())
            {
                var engine = kernel.Get<IPresentationEngine>();
                var first = engine.Add<Screen>(RegionNames.Modal, getModel: () => "a");
                // ReuseInfo(true) returns the same screen and keeps its model.
                Assert.Same(first, engine.Add<Screen>(RegionNames.Modal, new ReuseInfo(true), () => "b"));
                Assert.Equal("a", first.Model);
                // ReuseInfo(true, false) returns the same screen but replaces its model with c.
                Assert.Same(first, engine.Add<Screen>(RegionNames.Modal, new ReuseInfo(true, false), () => "c"));
                Assert.Equal("c", first.Model);
                engine.Add<Other>(RegionNames.Modal);
                Assert.Equal(2, engine.ItemsInRegion(RegionNames.Modal).Length);

                // removeSiblings creates a new Screen and clears the rest of the region,
                // deactivating the screens it removes.
                var alone = engine.Add<Screen>(RegionNames.Modal, removeSiblings: true);
                Assert.NotSame(first, alone);
                Assert.Equal(new object[] {alone}, engine.ItemsInRegion(RegionNames.Modal));
                Assert.False(first.IsActive);
                Assert.True(alone.IsActive);
            }
        }

        [Fact]
        public async Task SubscriptionRouteFiresOnlyWhileTheScreenIsRegistered()
        {
            using (var kernel = Kernel())
            {
                // The route is bound before the engine resolves the screen that it listens to.
                kernel.Bind<INavigationModule<Screen>>().To<ScreenNavigation>();
                var engine = kernel.Get<IPresentationEngine>();
                var screen = engine.Add<Screen>(RegionNames.Modal);

                screen.Requests.OnNext("x");
                await WaitFor(() => engine.ItemsInRegion(RegionNames.Notification).Length == 1);
                Assert.Equal("x", ((Other)engine.ItemsInRegion(RegionNames.Notification)[0]).Model);

                // Once the screen is removed from its region, its route no longer reacts to
                // requests.
                engine.Remove(RegionNames.Modal, screen);
                screen.Requests.OnNext("y");
                // A fixed delay gives a late route time to show a second screen, which the
                // assertion would then catch.
                await Task.Delay(200);
                Assert.Single(engine.ItemsInRegion(RegionNames.Notification));
            }
        }

        /// <summary>
        /// Runs a command as a click does: once it can execute.
        /// </summary>
        internal static async Task Click<TParam, TResult>(ReactiveCommand<TParam, TResult> command, TParam parameter = default)
        {
            // The command is cast to ICommand so CanExecute can be asked with the parameter; the
            // wait fails after 30 s if the command never becomes executable.
            await WaitFor(() => ((ICommand)command).CanExecute(parameter));
            await command.Execute(parameter);
        }

        internal static async Task WaitFor(Func<bool> condition, int seconds = 30)
        {
            // The condition is checked before each 20 ms delay, so one that is already true
            // returns at once.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                // Past the deadline the assertion fails the test with the message timed out.
                Assert.True(DateTime.UtcNow < end, "timed out");
                await Task.Delay(20);
            }
        }
    }
}
