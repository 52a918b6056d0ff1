/*
 * Builds an open-ended ramp test profile lazily: a flat warmup, then one-minute steps each 6 FTP
 * percent higher than the last, kept more than two steps ahead of the current tick. CourseData
 * holds power points in pairs marking each segment's start and end. CourseIntervalData holds the
 * named intervals, beginning with a whole-workout interval and the warmup. TrimWorkoutForCooldown
 * rebuilds the profile up to a tick and appends a five-minute cooldown, and _haveInsertedCooldown
 * then blocks any further growth or trimming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Player
{
	public class RampWorkoutShaper : BaseWorkoutShaper
	{
		const int WarmupHeight = 46;
		const int WarmupDurationInSeconds = 5 * 60;

		const int StepHeight = 6;
		const int StepDurationInSeconds = 60;

		const int CooldownStartHeight = 40;
		const int CooldownEndHeight = 30;
		const int CooldownDurationInSeconds = 5 * 60;

		const int FutureSteps = 2;

		bool _haveInsertedCooldown;

		public RampWorkoutShaper() : base(new List<ICourseData>(), new List<ICourseIntervalData>())
		{
			// Int32.MaxValue leaves the whole-workout interval open-ended until a cooldown fixes
			// its length.
			AppendInitialIntervals(Int32.MaxValue);

			for (var step = 0; step < FutureSteps; step++)
				AppendRampStep();
		}

		private void AppendInitialIntervals(int initialWorkoutIntervalLength)
		{
			CourseData.Add(new CourseData { Seconds = 0, FtpPercent = WarmupHeight});
			CourseData.Add(new CourseData { Seconds = WarmupDurationInSeconds, FtpPercent = WarmupHeight});

			CourseIntervalData.Add(new CourseIntervalData()
			{
				Name = "Workout", 
				Start = 0, 
				End = initialWorkoutIntervalLength, 
				StartTargetPowerPercent = WarmupHeight
			});
			CourseIntervalData.Add(new CourseIntervalData()
			{
				Name = "Warmup",
				Start = 0,
				End = WarmupDurationInSeconds,
				StartTargetPowerPercent = WarmupHeight
			});
		}

		public IEnumerable<ICourseData> CourseDatas => CourseData;

		public IEnumerable<ICourseIntervalData> CourseIntervalDatas => CourseIntervalData;

		public bool EnsureRampStepsPastTick(int tick, Action<ICourseIntervalData> newCourseIntervalHandler)
		{
			if(_haveInsertedCooldown)
				return false;

			var hasAdded = false;
			// Keeps the profile end more than two step lengths past tick. Example: the constructor
			// leaves the end at 420; tick 301 gives 301+120=421 >= 420, so one step to 480 is
			// added, and then 421 >= 480 fails.
			while (tick + FutureSteps * StepDurationInSeconds >= CourseData.Last().Seconds)
			{
				hasAdded = true;
				var append = AppendRampStep();
				newCourseIntervalHandler(append);
			}

			return hasAdded;
		}


		private ICourseIntervalData AppendRampStep(int? stepDuration = null)
		{
			var stepDurationToUse = stepDuration ?? StepDurationInSeconds;

			var previous = CourseData.Last();
			var ftpPercent = previous.FtpPercent + StepHeight;

			var stepStartTime = previous.Seconds;

			// Minus one skips the whole-workout interval, so the first step after the warmup is
			// named Step 1.
			var intervalIndex = CourseIntervalData.Count()-1;
			var stepName = $"Step {intervalIndex}";

			CourseData.Add(new CourseData{ Seconds = stepStartTime, FtpPercent = ftpPercent });
			CourseData.Add(new CourseData { Seconds = stepStartTime + stepDurationToUse, FtpPercent = ftpPercent });

			var courseIntervalData = new CourseIntervalData()
			{
				Start = stepStartTime,
				End = stepStartTime + stepDurationToUse,
				Name = stepName,
				StartTargetPowerPercent = ftpPercent
			};

			CourseIntervalData.Add(courseIntervalData);

			return courseIntervalData;
		}

		public void TrimWorkout(int tick)
		{
			if (_haveInsertedCooldown)
				return;

			// Rebuilding from the warmup discards steps generated for a later tick and keeps only
			// those the given tick needs.
			CourseData = new List<ICourseData>();
			CourseIntervalData = new List<ICourseIntervalData>();

			AppendInitialIntervals(Int32.MaxValue);
			EnsureRampStepsPastTick(tick, _ => { });
		}

		public bool TrimWorkoutForCooldown(int tick, int originalFtp, int currentFtp)

		{
			if (_haveInsertedCooldown)
				return false;

			_haveInsertedCooldown = true;

			CourseData = new List<ICourseData>();
			CourseIntervalData = new List<ICourseIntervalData>();

			// Clamping keeps the cooldown from starting inside the warmup; tick 120 becomes 301.
			tick = Math.Max(WarmupDurationInSeconds + 1, tick);

			var totalWorkoutLength = tick + CooldownDurationInSeconds;
			AppendInitialIntervals(totalWorkoutLength);

			while (CourseData.Last().Seconds + StepDurationInSeconds < tick)
				AppendRampStep();

			// we could have stopped just short of the next step. get them synchronized again.
			var amountOfProfileCompleted = CourseData.Last().Seconds;
			// Example: tick 450 adds whole steps ending at 360 and 420, then this adds a 30-second
			// step to 450 so the cooldown starts exactly at tick.
			if (amountOfProfileCompleted < tick)
				AppendRampStep(tick - amountOfProfileCompleted);

			// Reaching here always reports true; false only comes from the early return above.
			var isCooldown = true;
			AppendCooldownInterval(tick, originalFtp, currentFtp);

			return isCooldown;
		}

		private void AppendCooldownInterval(int tick, int originalFtp, int currentFtp)
		{
			// Non-positive FTPs become 1 so the ratio below is 1 and there is no division by zero.
			if (originalFtp <= 0 || currentFtp <= 0)
			{
				currentFtp = originalFtp = 1; // don't break.
			}

			var startSec = tick;
			var endSec = tick + CooldownDurationInSeconds;
			
			// scale the FTP to what they're currently capable of doing.
			CourseData.Add(new CourseData()
			{
				FtpPercent = CooldownStartHeight * currentFtp / originalFtp,
				Seconds = startSec
			});

			// Integer arithmetic truncates: original 200 and current 190 give a start of
			// 40*190/200=38 and an end of 30*190/200=28.
			CourseData.Add(new CourseData()
			{
				FtpPercent = CooldownEndHeight * currentFtp / originalFtp,
				Seconds = endSec
			});

			CourseIntervalData.Add(new CourseIntervalData()
			{
				Name = "Cooldown",
				Start = startSec,
				End = endSec,
				StartTargetPowerPercent = CooldownStartHeight * currentFtp / originalFtp
			});
		}
	}
}
