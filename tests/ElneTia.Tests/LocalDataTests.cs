/*
 * Exercises the desktop kernel's local storage end to end. Each test builds a kernel from a
 * command line that points at a fresh temp directory, resolves IUnitOfWork or repositories from
 * it, writes entities and asserts what comes back. Where data is written under one kernel and read
 * again through a second kernel on the same directory, the test checks persistence across a
 * restart rather than only in-memory state. The class sits in the "Desktop" collection, so xUnit
 * runs it one test at a time with the other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ElneTia.Client;
using ElneTia.Client.Desktop.Start;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;
using ElneTia.Interfaces;
using ElneTia.NonPortable;
using ElneTia.UnitOfWork;
using Ninject;
using Xunit;

namespace ElneTia.Tests
{
    /// <summary>
    /// The desktop kernel's local data over a temp data directory per test: the SQLite repositories through
    /// UnitOfWork, the entity queries, the workout-file cipher and the saved account.
    /// </summary>
    [Collection("Desktop")]
    public class LocalDataTests
    {
        /// <summary>
        /// Returns a new GUID-named path under the system temp folder, so no test sees another's
        /// database; the path is only built here, and nothing in this class deletes it afterwards.
        /// </summary>
        private static string NewDataDirectory() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        /// <summary>
        /// The data directory reaches the kernel only as a --dataDirectory= argument, the same form
        /// a real launch uses; every call builds a separate kernel, which the callers dispose.
        /// </summary>
        private static IKernel Kernel(string dataDirectory) =>
            DesktopKernel.Create(new DesktopCommandLineArgs(new[] {"--dataDirectory=" + dataDirectory}));

        [Fact]
        public void UnitOfWorkCommitsCreatesSavesAndDeletesToTheDatabaseAndRollsBackToNothing()
        {
            // Kept in a variable because the second kernel below must open the same directory.
            var dataDirectory = NewDataDirectory();
            using (var kernel = Kernel(dataDirectory))
            {
                var uow = kernel.Get<IUnitOfWork>();
                uow.Create<Member>(m => { m.Id = 7; m.FirstName = "Ann"; });
                var link = uow.Create<MemberWorkout>(x => { x.MemberId = 7; x.WorkoutId = 3; });
                uow.Save(link);
                uow.Create<WorkoutRecord>(x => { x.Id = "r1"; x.MemberId = 7; });
                uow.Create<WorkoutRecord>(x => { x.Id = "r2"; x.MemberId = 7; });
                // Commit writes all four pending rows, and only after it is link.Id expected to be
                // non-zero, since the MemberWorkout was created without an Id.
                uow.Commit();
                Assert.NotEqual(0, link.Id);

                // Member 8 and the deletion of link stay pending and are discarded by Rollback, so
                // the queries see exactly member 7 and one MemberWorkout row.
                uow.Create<Member>(m => m.Id = 8);
                uow.Delete(link);
                uow.Rollback();
                Assert.Equal(new[] {7}, uow.Query<Member>().Select(m => m.Id).ToArray());
                Assert.Equal(1, uow.GetCount<MemberWorkout>());
            }

            // A restart finds the rows again.
            using (var kernel = Kernel(dataDirectory))
            {
                var uow = kernel.Get<IUnitOfWork>();
                // This kernel is new, so member 7 can only come from what the first kernel
                // committed to the directory.
                var member = uow.GetById<Member, int>(7);
                member.FirstName = "Bo";
                uow.Save(member);
                uow.Commit();
                Assert.Equal("Bo", uow.GetAll<Member>().Single().FirstName);
                // Both records r1 and r2 survived the restart and the member's rename.
                Assert.Equal(2, uow.Query<WorkoutRecord>().Count(x => x.MemberId == 7));

                uow.Delete(member);
                uow.Commit();
                // After the delete is committed, GetById returns null rather than throwing.
                Assert.Null(uow.GetById<Member, int>(7));
            }
        }

        [Fact]
        public void EntityQueriesReturnOnlyTheMatchingRows()
        {
            // The directory path is inlined here because this test needs no restart.
            using (var kernel = Kernel(NewDataDirectory()))
            {
                var uow = kernel.Get<IUnitOfWork>();
                // ann is never saved and no Member rows exist in this test; it only carries Id 1
                // as the member the queries filter on.
                var ann = new Member {Id = 1};
                var day = new DateTime(2024, 5, 6);
                void Add<T>(Action<T> init) where T : IEntity => uow.Create(init);
                // Plan 20's only workout is 10, so these 3600 TotalTicks are what the plan details
                // later report as a TotalTime of one hour.
                Add<Workout>(x => { x.Id = 10; x.Name = "A"; x.TotalTicks = 3600; });
                Add<Workout>(x => { x.Id = 11; x.Name = "B"; });
                Add<MemberWorkout>(x => { x.MemberId = 1; x.WorkoutId = 10; });
                Add<MemberWorkout>(x => { x.MemberId = 2; x.WorkoutId = 11; });
                Add<Plan>(x => { x.Id = 20; x.CategoryId = 5; x.Name = "Base"; });
                Add<Plan>(x => { x.Id = 21; x.CategoryId = 6; });
                Add<PlanWeek>(x => { x.PlanId = 20; x.SortOrder = 1; });
                Add<PlanWorkout>(x => { x.PlanId = 20; x.WorkoutId = 10; x.Week = 1; });
                Add<PlanWorkout>(x => { x.PlanId = 21; x.WorkoutId = 11; });
                // The three activities are arranged so that each filter drops a different row: b
                // is two days earlier, and c belongs to member 2.
                Add<PlannedActivity>(x => { x.Id = "a"; x.MemberId = 1; x.WorkoutId = 10; x.Date = day; });
                Add<PlannedActivity>(x => { x.Id = "b"; x.MemberId = 1; x.WorkoutId = 11; x.Date = day.AddDays(-2); });
                Add<PlannedActivity>(x => { x.Id = "c"; x.MemberId = 2; x.WorkoutId = 10; x.Date = day; });
                Add<CalendarRecurrence>(x => { x.Id = "r1"; x.MemberId = 1; });
                Add<CalendarRecurrence>(x => { x.Id = "r2"; x.MemberId = 2; });
                Add<Team>(x => x.Id = 30);
                Add<Team>(x => x.Id = 31);
                Add<TeamMember>(x => { x.MemberId = 1; x.TeamId = 30; });
                Add<TeamWorkout>(x => { x.TeamId = 30; x.WorkoutId = 10; });
                Add<TeamWorkout>(x => { x.TeamId = 31; x.WorkoutId = 11; });
                uow.Commit();

                var workouts = uow.GetRepository<IWorkoutRepository, Workout>();
                // Ids 10 and 12 are asked for, but only 10 exists. Get(ann) follows the
                // MemberWorkout links, which leave out 11 (linked to member 2), and the extra Name
                // == "B" predicate then matches nothing.
                Assert.Equal(new[] {10}, workouts.FindAll(new[] {10, 12}).Select(x => x.Id));
                Assert.Equal(new[] {10}, workouts.Get(ann).Select(x => x.Id));
                Assert.Empty(workouts.Get(ann, x => x.Name == "B"));

                var plans = kernel.Get<IPlanRepository>();
                // Only plan 20 is in category 5 and no plan is in category 7, so Single succeeds.
                var plan = plans.FindAll(new[] {new PlanCategory {Id = 5}, new PlanCategory {Id = 7}}).Single();
                Assert.Equal(20, plan.Id);
                var details = plans.GetPlanDetailsById(20);
                // The tuple checks name, workout count and total time in one assertion; plan 20
                // has one PlanWorkout, for workout 10.
                Assert.Equal(("Base", 1, TimeSpan.FromHours(1)), (details.Name, details.TotalWorkouts, details.TotalTime));
                // An unknown plan id gives a details object carrying an error message, not null or
                // an exception.
                Assert.NotNull(plans.GetPlanDetailsById(22).ErrorMessage);
                Assert.Equal(new[] {10}, uow.GetRepository<IPlanWorkoutRepository, PlanWorkout>().FindAll(new[] {plan}).Select(x => x.WorkoutId));

                var activities = kernel.Get<IPlannedActivityRepository>();
                // A null filter returns both of ann's activities; they are sorted here so the
                // assertion does not depend on the query's order.
                Assert.Equal(new[] {"a", "b"}, activities.Get(ann, null).Select(x => x.Id).OrderBy(x => x));
                Assert.Equal(new[] {"a"}, activities.Get(ann, x => x.Date >= day).Select(x => x.Id));
                // Only a matches member 1, workout 10 and that day; c has the same workout and day
                // but member 2. Ann's workout 11 is two days earlier, so the next query is empty.
                Assert.Equal(new[] {"a"}, activities.GetInstancesOfScheduledWorkout(ann, 10, day).Select(x => x.Id));
                Assert.Empty(activities.GetInstancesOfScheduledWorkout(ann, 11, day));
                Assert.Equal(new[] {"r1"}, kernel.Get<ICalendarRecurrenceRepository>().GetRecurrencesForMember(ann).Select(x => x.Id));

                var teams = uow.GetRepository<ITeamRepository, Team>();
                // Team 31 exists and 32 does not. Ann's teams come from TeamMember, which links
                // her only to 30, and the TeamWorkout lookup takes Team objects rather than ids.
                Assert.Equal(new[] {31}, teams.FindAll(new[] {31, 32}).Select(x => x.Id));
                Assert.Equal(new[] {30}, teams.Get(ann).Select(x => x.Id));
                Assert.Equal(new[] {11}, uow.GetRepository<ITeamWorkoutRepository, TeamWorkout>().FindAll(teams.FindAll(new[] {31})).Select(x => x.WorkoutId));
            }
        }

        [Fact]
        public void WorkoutFileWrittenEncryptedReadsBackAfterARestart()
        {
            var dataDirectory = NewDataDirectory();
            var file = new CustomFileId(Path.Combine(dataDirectory, "workouts", "1.txt"));
            var text = Encoding.UTF8.GetBytes("[COURSE HEADER]\nVERSION = 2\n");
            // The first kernel is disposed right after writing, so decryption below goes through a
            // new kernel's ICryptographyService.
            using (var kernel = Kernel(dataDirectory))
                new WorkoutEncryptionService(kernel.Get<ICryptographyService>(), new FileStore()).Encrypt(file, text);

            // These are the raw bytes from disk: they must start with a fixed four-character
            // prefix and contain no plaintext header word.
            var written = File.ReadAllBytes(file.Name);
            Assert.Equal("++++", Encoding.UTF8.GetString(written, 0, 4));
            Assert.DoesNotContain("COURSE", Encoding.UTF8.GetString(written));

            using (var kernel = Kernel(dataDirectory))
            {
                var store = new FileStore();
                var service = new WorkoutEncryptionService(kernel.Get<ICryptographyService>(), store);
                // FileStore.Invoke hands the lambda its value for the file, and the decrypted
                // result must equal the original bytes exactly.
                Assert.Equal(text, store.Invoke(file, c => service.Decrypt(c, "1")));
            }
        }
    }
}
