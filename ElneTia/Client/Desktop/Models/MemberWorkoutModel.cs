/*
 * Gives a member's saved workout entry bindable VideoPath and IsFavorite values. Refresh, which
 * the constructor runs, loads them from MemberWorkout, and Flush writes edits back to the same
 * instance.
 */
using ReactiveUI;
using System;
using ElneTia.Client.Domain;

namespace ElneTia.Client.Desktop.Models {
	public class MemberWorkoutModel : ReactiveObject {
		public MemberWorkoutModel(MemberWorkout memberWorkout) {
			MemberWorkout = memberWorkout ?? throw new ArgumentNullException(nameof(memberWorkout));
			Refresh();
		}

		public MemberWorkout MemberWorkout { get; }

		/// <summary>
		/// These ids read through to MemberWorkout on each access and cannot be edited here.
		/// </summary>
		public int Id => MemberWorkout.Id;
		public int MemberId => MemberWorkout.MemberId;
		public int WorkoutId => MemberWorkout.WorkoutId;

		private string _videoPath;
		public string VideoPath {
			get => _videoPath;
			set => this.RaiseAndSetIfChanged(ref _videoPath, value);
		}

		private bool _isFavorite;
		public bool IsFavorite {
			get => _isFavorite;
			set => this.RaiseAndSetIfChanged(ref _isFavorite, value);
		}

		public void Flush() {
			MemberWorkout.IsFavorite = IsFavorite;
			MemberWorkout.VideoPath = VideoPath;
		}

		public void Refresh() {
			VideoPath = MemberWorkout.VideoPath;
			IsFavorite = MemberWorkout.IsFavorite;
		}
	}
}
