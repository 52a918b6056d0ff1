/*
 * Holds the workout list's filter state and current sort order, and derives IsFiltering from them.
 * The constructor turns list edits into property changes, watches every change to recompute
 * IsFiltering, and installs a name sort that can pin ramp tests first.
 */
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Linq;

namespace ElneTia.Client.Desktop.Models {
	public class WorkoutFilterModel : ReactiveObject {
		public IReactiveList<string> Durations { get; } = new ReactiveList<string>();
		public IReactiveList<string> Intensities { get; } = new ReactiveList<string>();
		public IReactiveList<string> Zones { get; } = new ReactiveList<string>();
		private readonly ObservableAsPropertyHelper<bool> _isFiltering;

		public WorkoutFilterModel() {
			// Adding or removing items leaves the list reference unchanged. These subscriptions
			// therefore raise a property change, which feeds the Changed stream below.
			Durations.Changed.Subscribe(_ => this.RaisePropertyChanged(nameof(Durations)));
			Intensities.Changed.Subscribe(_ => this.RaisePropertyChanged(nameof(Intensities)));
			Zones.Changed.Subscribe(_ => this.RaisePropertyChanged(nameof(Zones)));

			// Waits until changes pause for 0.2 seconds, so a burst of edits is evaluated once.
			// DistinctUntilChanged then publishes IsFiltering only when its value flips.
			Changed.Throttle(TimeSpan.FromSeconds(0.2))
				.Select(_ => !IsDefault)
				.DistinctUntilChanged()
				.ObserveOn(RxApp.MainThreadScheduler)
				.ToProperty(this, m => m.IsFiltering, out _isFiltering);

			SortingFuncs = new WorkoutModelSortFuncs {
				NameAscending = SortNameAscendingPinRampTest
			};
			Sort = SortingFuncs.NameAscending;
		}

		private bool IsDefault => string.IsNullOrEmpty(Term)
		                          && !HasInstructions
		                          && !Durations.Any()
		                          && !Intensities.Any()
		                          && !Zones.Any();

		public bool IsFiltering => _isFiltering.Value;

		private bool _hasInstructions;
		public bool HasInstructions {
			get => _hasInstructions;
			set => this.RaiseAndSetIfChanged(ref _hasInstructions, value);
		}

		private Func<WorkoutModel, WorkoutModel, int> _sort;
		public Func<WorkoutModel, WorkoutModel, int> Sort {
			get => _sort;
			// Null falls back to the name sort; Reset relies on this to restore the default order.
			set => this.RaiseAndSetIfChanged(ref _sort, value ?? SortingFuncs.NameAscending);
		}

		private string _term;
		public string Term {
			get => _term;
			set => this.RaiseAndSetIfChanged(ref _term, value);
		}

		public bool TryPinRampTest { get; set; }

		public WorkoutModelSortFuncs SortingFuncs { get; }

		public void Reset() {
			HasInstructions = false;
			Durations.Clear();
			Intensities.Clear();
			Zones.Clear();
			Sort = null;
		}

		/// <summary>
		/// Unlike Reset, this also empties the search term.
		/// </summary>
		public void Clear() {
			Reset();
			Term = null;
		}

		public int SortNameAscendingPinRampTest(WorkoutModel lhs, WorkoutModel rhs) {
			if (TryPinRampTest) {
				// Pinning applies only when no filter is set, or when the term is "ftp" in any
				// letter case. When it applies, a ramp test on the left is ordered first;
				// otherwise a ramp test on the right is.
				if (IsDefault || Term?.ToLowerInvariant() == "ftp") {
					if (lhs.IsRampTest)
						return -1;
					if (rhs.IsRampTest)
						return 1;
				}
			}

			// Ordinal comparison orders by character code, so "Zed" comes before "alpha".
			return string.Compare(lhs.Name, rhs.Name, StringComparison.Ordinal);
		}
	}
}
