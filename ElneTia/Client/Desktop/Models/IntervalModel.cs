/*
 * Presents one interval's statistics as bindable properties for the desktop UI. The constructor
 * takes an IIntervalData, rejects null, and calls Refresh. Refresh copies each figure from Data
 * into a property whose private setter raises a change notification only when the value differs.
 * Callers run Refresh again to pick up later changes in the underlying data, since no other code
 * here sets these properties.
 */
using ReactiveUI;
using System;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Models {
	public class IntervalModel : ReactiveObject {
		public IntervalModel(IIntervalData data) {
			Data = data ?? throw new ArgumentNullException(nameof(data));
			// Fills the properties before the object is handed to any binding.
			Refresh();
		}

		private int _cadence;
		public int Cadence {
			get => _cadence;
			private set => this.RaiseAndSetIfChanged(ref _cadence, value);
		}

		public IIntervalData Data { get; }

		private TimeSpan _duration;
		public TimeSpan Duration {
			get => _duration;
			private set => this.RaiseAndSetIfChanged(ref _duration, value);
		}

		private int _heartRate;
		public int HeartRate {
			get => _heartRate;
			private set => this.RaiseAndSetIfChanged(ref _heartRate, value);
		}

		private double _kj;
		public double Kj {
			get => _kj;
			private set => this.RaiseAndSetIfChanged(ref _kj, value);
		}

		private string _name;
		public string Name {
			get => _name;
			private set => this.RaiseAndSetIfChanged(ref _name, value);
		}

		private int _normalizedPower;
		public int NormalizedPower {
			get => _normalizedPower;
			private set => this.RaiseAndSetIfChanged(ref _normalizedPower, value);
		}

		private int _power;
		public int Power {
			get => _power;
			private set => this.RaiseAndSetIfChanged(ref _power, value);
		}

		private int _targetPower;
		public int TargetPower {
			get => _targetPower;
			private set => this.RaiseAndSetIfChanged(ref _targetPower, value);
		}

		private int _sortOrder;
		public int SortOrder {
			get => _sortOrder;
			private set => this.RaiseAndSetIfChanged(ref _sortOrder, value);
		}

		private double _tss;
		public double Tss {
			get => _tss;
			private set => this.RaiseAndSetIfChanged(ref _tss, value);
		}

		private int _wattPerKg;
		public int WattPerKg {
			get => _wattPerKg;
			private set => this.RaiseAndSetIfChanged(ref _wattPerKg, value);
		}

		public void Refresh() {
			Cadence = Data.AverageCadence;
			// Duration is the gap between End and Start, read as seconds. For example, Start 120
			// and End 420 give 300 seconds, which displays as 00:05:00.
			Duration = TimeSpan.FromSeconds(Data.End - Data.Start);
			HeartRate = Data.AverageHeartRate;
			Kj = Data.Kilojoules;
			Name = Data.Name;
			NormalizedPower = Data.NormalizedPower;
			Power = Data.AveragePower;
			TargetPower = Data.AverageTargetPower;
			// SortOrder reuses Start, so intervals order by when they begin.
			SortOrder = Data.Start;
			Tss = Data.TrainingStressScore;
		}
	}
}
