/*
 * Covers the order in which the unit of work commits and rolls back, how the master lookup chooses
 * among its lookups, and two training calculations.
 */
using System;
using System.Collections.Generic;
using ElneTia.Adapter;
using ElneTia.Interfaces;
using ElneTia.Lookup;
using ElneTia.UnitOfWork;
using ElneTia.Utilities;
using Xunit;

namespace ElneTia.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// A change that writes its commit, committed and undo calls to a shared log, so the test
        /// can read the order in which the unit of work calls them.
        /// </summary>
        private class LoggedChange : IChange
        {
            private readonly List<string> log;
            private readonly string name;
            public LoggedChange(List<string> log, string name) { this.log = log; this.name = name; }
            public Action OnCommit { get; set; }
            public bool Abort { get; set; }
            public bool IsAsync => false;
            public void AddTo(CommitSet set) { }
            public void Commit() { log.Add("commit " + name); OnCommit?.Invoke(); }
            public void OnCommitted() => log.Add("committed " + name);
            public void OnCommitting() { }
            public void OnRolledBack() { }
            public void OnRollingBack() { }
            public void Rollback() => log.Add("undo " + name);
        }

        [Fact]
        public void UnitOfWorkCommitsOldestFirstAndUndoesNewestFirst()
        {
            var log = new List<string>();
            var uow = new UnitOfWork.UnitOfWork(new ChangeList(), new Accessor(null, null, null), new NullProfiler());
            var a = new LoggedChange(log, "a");
            // Adding c from inside a's commit shows that a change added while committing is
            // committed in the same pass, after b.
            a.OnCommit = () => uow.AddChange(new LoggedChange(log, "c"));
            uow.AddChange(a);
            uow.AddChange(new LoggedChange(log, "b"));
            uow.Commit();
            // Every Commit runs before any OnCommitted, and both run oldest first; the unit of
            // work is then no longer dirty.
            Assert.Equal(new[] { "commit a", "commit b", "commit c", "committed a", "committed b", "committed c" }, log);
            Assert.False(uow.IsDirty);

            log.Clear();
            uow.AddChange(new LoggedChange(log, "a"));
            uow.AddChange(new LoggedChange(log, "b"));
            uow.Rollback();
            // Rollback undoes the pending changes newest first.
            Assert.Equal(new[] { "undo b", "undo a" }, log);
        }

        [Fact]
        public void MasterLookupUsesFirstFittingLookupOrRefuses()
        {
            var first = new BasicLookup<string, object>(new BasicFactory<object>());
            var second = new BasicLookup<string, object>(new BasicFactory<object>());
            var match = new object();
            first.Match("x", match, true, true, false);
            second.Match("x", new object(), true, true, false);
            // Both lookups match x, and the master returns the first one's object.
            var master = new MasterLookup(new List<ILookup> { first, second });

            Assert.Same(match, master.Find<string, object>("x"));
            // A null key finds nothing instead of throwing, and a type pair that no lookup serves
            // throws NotSupportedException.
            Assert.Null(master.Find<string, object>(null));
            Assert.Throws<NotSupportedException>(() => master.Find<string, Uri>("x"));
        }

        [Fact]
        public void EstimatedTssIsScaledDownPastOneHour()
        {
            Assert.Equal(100, Calculations.EstimateTss(10, TimeSpan.FromHours(1)));
            // At the same input, 1.25 h gives 116, less than the 125 that scaling 100 by the time
            // would give.
            Assert.Equal(116, Calculations.EstimateTss(10, TimeSpan.FromHours(1.25)));
            // An input of 11 over one hour gives 0.
            Assert.Equal(0, Calculations.EstimateTss(11, TimeSpan.FromHours(1)));
        }

        [Fact]
        public void RampTestEndedBeforeAMinuteGivesAnInvalidFtp()
        {
            // A ramp test with no samples at all yields an FTP that IsFtpValid rejects.
            Assert.False(Calculations.IsFtpValid(Calculations.CalculateFtpFromRampTest(250, new IWorkoutData[0])));
        }
    }
}
