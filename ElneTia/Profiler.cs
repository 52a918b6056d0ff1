/*
 * Watch and Step hand back an IDisposable for use in a using block, and here Step returns a
 * Disposable whose Dispose does nothing. ProfilerStep holds a timing tree. Each step starts its
 * Stopwatch when it is built, AddChild links a child to its parent, and Dispose stops the clock,
 * raises Disposed and calls the static Filter. As a Disposed handler, step_Disposed publishes
 * steps whose parent is this thread's root to _stepGroupCompleted, then moves _current back up to
 * the parent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia
{
    [Preserve(AllMembers = true)]
    public class Profiler : IProfiler
    {
        /// <summary>
        /// The default returns false for every step.
        /// </summary>
        public static Func<IStep, bool> Filter { get; set; } = _ => false;

        /// <summary>
        /// The default ignores the text it is given.
        /// </summary>
        public static Action<string> Write { get; set; } = s => { };

        /// <summary>
        /// Thread-static, so each thread tracks its own current and root step; both start null on
        /// every thread.
        /// </summary>
        [ThreadStatic] private static ProfilerStep _current;
        [ThreadStatic] private static ProfilerStep _root;
        private readonly ISubject<ProfilerStep> _stepGroupCompleted = new Subject<ProfilerStep>();

        public Profiler() { }

        public static IDisposable Watch(string description = null,
            [CallerMemberName] string callerName = null,
            [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = -1)
        {
            return new Profiler().Step(description, callerName, callerFilePath, callerLineNumber);
        }

        public IDisposable Step(string description,
            [CallerMemberName] string callerName = null,
            [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = -1)
        {
            return new Disposable();
        }

        /// <summary>
        /// Recurses depth-first with one more tab per level: a root with child A, where A has child
        /// B, yields a line "\tA…" followed by "\t\tB…".
        /// </summary>
        private static string PrintChildren(IStep step, int tabs = 1)
        {
            string result = string.Empty;

            step.Children.ForEach(s =>
            {
                result = result +
                         new string('\t', tabs) +
                         s.PrettyString + Environment.NewLine;

                result += PrintChildren(s, tabs + 1);
            });

            return result;
        }

        private sealed class ProfilerStep : IStep, IDisposable
        {
            public string Caller { get; }
            public IList<IStep> Children { get; } = new List<IStep>();
            public string Description { get; }

            public TimeSpan Elapsed { get { return _stopwatch.Elapsed; } }

            /// <summary>
            /// One-based position among the parent's children, found by a linear IndexOf; a step
            /// with no ProfilerStep parent gets 0.
            /// </summary>
            public int Index => this.Parent is ProfilerStep parent
                ? parent.Children.IndexOf(this) + 1
                : 0;

            public IStep Parent { get; }

            public string PrettyString => $"{Description} {Elapsed}; ({Caller})";

            private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

            public ProfilerStep(string description,
                string callerName = null,
                string callerFilePath = null,
                int callerLineNumber = -1)
                : this(null, description, callerName, callerFilePath, callerLineNumber)
            {
            }

            private ProfilerStep(ProfilerStep parent,
                string description,
                string callerName = null,
                string callerFilePath = null,
                int callerLineNumber = -1)

            {
                // With no caller information the text is " [;-1]", which Trim reduces to "[;-1]".
                Caller = $"{callerName} [{callerFilePath};{callerLineNumber}]".Trim();
                Description = description;
                Parent = parent;
            }

            public ProfilerStep AddChild(string description,
                string callerName = null,
                string callerFilePath = null,
                int callerLineNumber = -1)
            {
                // Locking the list serializes concurrent AddChild calls on one parent, so each
                // child gets a distinct slot and Index stays stable.
                lock (Children)
                {
                    ProfilerStep child = new ProfilerStep(this, description, callerName, callerFilePath, callerLineNumber);

                    Children.Add(child);

                    return child;
                }
            }

            public void Dispose()
            {
                // The clock stops first so that Elapsed is already frozen when Disposed handlers
                // and Filter read it.
                _stopwatch.Stop();
                OnDisposed(EventArgs.Empty);

                Profiler.Filter?.Invoke(this);
            }

            public event EventHandler<EventArgs> Disposed;

            private void OnDisposed(EventArgs e)
            {
                Disposed?.Invoke(this, e);
            }

            public override string ToString()
            {
                if (Parent == null)
                    return string.Empty;

                string parentString = Parent.ToString();

                // Builds dotted outline numbers: a root's first child gives "1", and that child's
                // second child gives "1.2".
                return string.IsNullOrWhiteSpace(parentString) ? Index.ToString() : $"{parentString}.{Index.ToString()}";
            }
        }

        private void step_Disposed(object sender, EventArgs e)
        {
            ProfilerStep step = (ProfilerStep)sender;

            // Reference comparison against this thread's root, so only top-level steps are
            // published as completed groups.
            if (step.Parent == _root)
            {
                _stepGroupCompleted.OnNext(step);
            }

            // Detaching the handler stops the finished step from keeping this profiler reachable
            // through its event.
            step.Disposed -= step_Disposed;

            // Only the step being closed moves _current upward, and a step without a parent stays
            // current.
            if (step == _current && step.Parent != null)
            {
                _current = step.Parent as ProfilerStep;
            }
        }

        private class Disposable : IDisposable
        {
            public void Dispose() { }
        }
    }
}
