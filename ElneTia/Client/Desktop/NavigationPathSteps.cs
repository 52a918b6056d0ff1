/*
 * Every overload funnels into the most general form, which takes both the current view model and
 * the result: the OnNavigating forms into OnNavigatingAwait, In into the two-argument region
 * function, WithModel into the two-argument model function, and OnNavigated and Delay into
 * OnNavigatedFuncs. Each step changes the path it is given and returns that same path, so calls
 * chain. The list steps append, so each call adds an entry in the order declared. RegionNameFunc,
 * ModelFunc and ReuseInfo are single values, so the last call to In, WithModel or ReuseIfExists
 * wins.
 */
using System;
using System.Threading.Tasks;

namespace ElneTia.Client.Desktop
{
    /// <summary>
    /// The fluent steps the navigation modules declare their routes with: where the target shows
    /// (In), with what model (WithModel), whether it replaces its siblings (ByItself) or reuses an
    /// existing view (ReuseIfExists), and what runs before (OnNavigating*) and after (OnNavigated*,
    /// Delay) it shows, in the order declared.
    /// </summary>
    public static class NavigationPathSteps
    {
        /// <summary>
        /// The synchronous action is wrapped in an already completed task so it joins the same list
        /// as the awaited steps; the result argument is discarded.
        /// </summary>
        public static NavigationPath<TViewModel, TResult> OnNavigating<TViewModel, TResult>(
            this NavigationPath<TViewModel, TResult> path, Action<TViewModel> action)
            where TViewModel : BaseViewModel
        {
            return path.OnNavigatingAwait((viewModel, _) =>
            {
                action(viewModel);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Adapts the one-argument function by dropping the result argument.
        /// </summary>
        public static NavigationPath<TViewModel, TResult> OnNavigatingAwait<TViewModel, TResult>(
            this NavigationPath<TViewModel, TResult> path, Func<TViewModel, Task> func)
            where TViewModel : BaseViewModel
        {
            return path.OnNavigatingAwait((viewModel, _) => func(viewModel));
        }

        /// <summary>
        /// Adds to OnNavigatingFuncs instead of replacing, so two calls keep two entries, in call
        /// order.
        /// </summary>
        public static NavigationPath<TViewModel, TResult> OnNavigatingAwait<TViewModel, TResult>(
            this NavigationPath<TViewModel, TResult> path, Func<TViewModel, TResult, Task> func)
            where TViewModel : BaseViewModel
        {
            path.OnNavigatingFuncs.Add(func);
            return path;
        }

        /// <summary>
        /// A fixed name: the view model and the result are both ignored.
        /// </summary>
        public static NavigationPath<TViewModel, TTargetViewModel, TResult> In<TViewModel, TTargetViewModel, TResult>(
            this NavigationPath<TViewModel, TTargetViewModel, TResult> path, string regionName)
            where TViewModel : BaseViewModel where TTargetViewModel : BaseViewModel
        {
            return path.In((_, __) => regionName);
        }

        public static NavigationPath<TViewModel, TTargetViewModel, TResult> In<TViewModel, TTargetViewModel, TResult>(
            this NavigationPath<TViewModel, TTargetViewModel, TResult> path, Func<TViewModel, string> regionNameFunc)
            where TViewModel : BaseViewModel where TTargetViewModel : BaseViewModel
        {
            return path.In((viewModel, _) => regionNameFunc(viewModel));
        }

        /// <summary>
        /// Overwrites any region function set before.
        /// </summary>
        public static NavigationPath<TViewModel, TTargetViewModel, TResult> In<TViewModel, TTargetViewModel, TResult>(
            this NavigationPath<TViewModel, TTargetViewModel, TResult> path, Func<TViewModel, TResult, string> regionNameFunc)
            where TViewModel : BaseViewModel where TTargetViewModel : BaseViewModel
        {
            path.RegionNameFunc = regionNameFunc;
            return path;
        }

        /// <summary>
        /// The function is called each time the stored model function runs, not once here.
        /// </summary>
        public static NavigationPath<TViewModel, TTargetViewModel, TResult> WithModel<TViewModel, TTargetViewModel, TResult>(
            this NavigationPath<TViewModel, TTargetViewModel, TResult> path, Func<object> modelFunc)
            where TViewModel : BaseViewModel where TTargetViewModel : BaseViewModel
        {
            return path.WithModel((_, __) => modelFunc());
        }

        public static NavigationPath<TViewModel, TTargetViewModel, TResult> WithModel<TViewModel, TTargetViewModel, TResult>(
            this NavigationPath<TViewModel, TTargetViewModel, TResult> path, Func<TResult, object> modelFunc)
            where TViewModel : BaseViewModel where TTargetViewModel : BaseViewModel
        {
            return path.WithModel((_, result) => modelFunc(result));
        }

        /// <summary>
        /// Overwrites any model function set before.
        /// </summary>
        public static NavigationPath<TViewModel, TTargetViewModel, TResult> WithModel<TViewModel, TTargetViewModel, TResult>(
            this NavigationPath<TViewModel, TTargetViewModel, TResult> path, Func<TViewModel, TResult, object> modelFunc)
            where TViewModel : BaseViewModel where TTargetViewModel : BaseViewModel
        {
            path.ModelFunc = modelFunc;
            return path;
        }

        /// <summary>
        /// Only sets the flag; no step here clears it again.
        /// </summary>
        public static NavigationPath<TViewModel, TTargetViewModel, TResult> ByItself<TViewModel, TTargetViewModel, TResult>(
            this NavigationPath<TViewModel, TTargetViewModel, TResult> path)
            where TViewModel : BaseViewModel where TTargetViewModel : BaseViewModel
        {
            path.RemoveSiblings = true;
            return path;
        }

        /// <summary>
        /// Stores both flags in a new ReuseInfo, replacing any set before; reuseModel is true
        /// unless false is passed.
        /// </summary>
        public static NavigationPath<TViewModel, TTargetViewModel, TResult> ReuseIfExists<TViewModel, TTargetViewModel, TResult>(
            this NavigationPath<TViewModel, TTargetViewModel, TResult> path, bool reuseModel = true)
            where TViewModel : BaseViewModel where TTargetViewModel : BaseViewModel
        {
            path.ReuseInfo = new ReuseInfo(true, reuseModel);
            return path;
        }

        public static NavigationPath<TViewModel, TTargetViewModel, TResult> OnNavigated<TViewModel, TTargetViewModel, TResult>(
            this NavigationPath<TViewModel, TTargetViewModel, TResult> path, Action<TViewModel, TTargetViewModel> action)
            where TViewModel : BaseViewModel where TTargetViewModel : BaseViewModel
        {
            return path.OnNavigated((viewModel, target, _) => action(viewModel, target));
        }

        /// <summary>
        /// Wrapped in a completed task so synchronous and awaited steps share one list and keep
        /// their declared order.
        /// </summary>
        public static NavigationPath<TViewModel, TTargetViewModel, TResult> OnNavigated<TViewModel, TTargetViewModel, TResult>(
            this NavigationPath<TViewModel, TTargetViewModel, TResult> path, Action<TViewModel, TTargetViewModel, TResult> action)
            where TViewModel : BaseViewModel where TTargetViewModel : BaseViewModel
        {
            path.OnNavigatedFuncs.Add((viewModel, target, result) =>
            {
                action(viewModel, target, result);
                return Task.CompletedTask;
            });
            return path;
        }

        /// <summary>
        /// Unlike OnNavigated, the function's own task is stored as is, with only the result
        /// argument dropped.
        /// </summary>
        public static NavigationPath<TViewModel, TTargetViewModel, TResult> OnNavigatedAwait<TViewModel, TTargetViewModel, TResult>(
            this NavigationPath<TViewModel, TTargetViewModel, TResult> path, Func<TViewModel, TTargetViewModel, Task> func)
            where TViewModel : BaseViewModel where TTargetViewModel : BaseViewModel
        {
            path.OnNavigatedFuncs.Add((viewModel, target, _) => func(viewModel, target));
            return path;
        }

        /// <summary>
        /// Waits before the steps declared after it run.
        /// </summary>
        public static NavigationPath<TViewModel, TTargetViewModel, TResult> Delay<TViewModel, TTargetViewModel, TResult>(
            this NavigationPath<TViewModel, TTargetViewModel, TResult> path, TimeSpan delay)
            where TViewModel : BaseViewModel where TTargetViewModel : BaseViewModel
        {
            // The span is captured now, but Task.Delay runs only when the entry is called, so an
            // invalid span throws then; a zero span gives a completed task.
            path.OnNavigatedFuncs.Add((_, __, ___) => Task.Delay(delay));
            return path;
        }
    }
}
