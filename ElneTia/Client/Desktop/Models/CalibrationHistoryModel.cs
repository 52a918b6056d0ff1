/*
 * Holds one history entry's values as bindable properties. Each setter goes through ReactiveUI's
 * RaiseAndSetIfChanged, so a change notification is raised only when the new value differs from
 * the stored one. Temperature, Time and Offset are nullable and start as null, so an entry can
 * lack any of them.
 */
using System;
using ReactiveUI;

namespace ElneTia.Client.Desktop.Models
{
	public class CalibrationHistoryModel : ReactiveObject
	{
		/// <summary>
		/// Starts true, so a new entry reads as successful until a setter says otherwise.
		/// </summary>
		private bool _wasSuccessful = true;
		private byte _autoZeroStatus;
		private float? _temperature;
		private float? _time;
		private int? _offset;
		private DateTime _updated;

		public bool WasSuccessful
		{
			get { return _wasSuccessful; }
			set { this.RaiseAndSetIfChanged( ref _wasSuccessful, value ); }
		}

		public byte AutoZeroStatus
		{
			get { return _autoZeroStatus; }
			set { this.RaiseAndSetIfChanged( ref _autoZeroStatus, value ); }
		}

		public float? Temperature
		{
			get { return _temperature; }
			set { this.RaiseAndSetIfChanged( ref _temperature, value ); }
		}

		public float? Time
		{
			get { return _time; }
			set { this.RaiseAndSetIfChanged( ref _time, value ); }
		}

		public int? Offset
		{
			get { return _offset; }
			set { this.RaiseAndSetIfChanged( ref _offset, value ); }
		}

		public DateTime Updated
		{
			get { return _updated; }
			set { this.RaiseAndSetIfChanged( ref _updated, value ); }
		}
	}
}
