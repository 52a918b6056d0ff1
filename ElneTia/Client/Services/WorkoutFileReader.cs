/*
 * Parses a tab-separated workout file, organised in sections, into course power points, on-screen
 * texts, intervals, trainer modes and peak power phase targets, then answers per-tick queries
 * against them. The protected constructor passes every line to Read. There, DetermineSection
 * switches the current section on marker lines, and one Parse*Line method per section fills a
 * private list. After the last line, the injected fake interval service expands the parsed
 * intervals. All parsing finishes inside the constructor, so the query methods only read complete
 * state. Static helpers split, join and repair raw line arrays without needing an instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using ElneTia.Shared.Services.Domain;
using ElneTia.Shared.Services.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.TrainerModes;
using ITrainerMode = ElneTia.Devices.Client.Interfaces.Devices.ITrainerMode;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// Derived types add context such as the owning workout. All parsing and querying lives here,
    /// and IsValid reports whether the data lines produced a positive length.
    /// </summary>
    public abstract class WorkoutFileReader
    {
        #region Constraint Names

        /// <summary>
        /// Section markers are unanchored, so a marker anywhere in a line switches the section. The
        /// marker line itself is never parsed as content.
        /// </summary>
        private static readonly Regex HeaderBegin = new Regex(@"\[COURSE HEADER\]");
        private static readonly Regex DataBegin = new Regex(@"\[COURSE DATA\]");
        private static readonly Regex TextBegin = new Regex(@"\[COURSE TEXT\]");
        private static readonly Regex IntervalBegin = new Regex(@"\[INTERVAL DATA\]");
        private static readonly Regex PeakPowerPhaseTargetsBegin = new Regex(@"\[PEAK POWER PHASE TARGETS\]");
        private static readonly Regex ModeBegin = new Regex(@"\[MODE DATA\]");
        /// <summary>
        /// Matches any closing marker such as [END COURSE DATA]. DetermineSection tests it first,
        /// which puts the reader in no section until the next opening marker.
        /// </summary>
        private static readonly Regex SectionEnd = new Regex(@"\[END.+\]");

        /// <summary>
        /// Header patterns capture everything after 'KEY = '. ParseHeaderLine tests each line
        /// against every pattern and applies each match.
        /// </summary>
        private static readonly Regex VersionRegex = new Regex(@"VERSION = (.+)");
        private static readonly Regex UnitsRegex = new Regex(@"UNITS = (.+)");
        private static readonly Regex DescriptionRegex = new Regex(@"DESCRIPTION = (.+)");
        /// <summary>
        /// Only unsigned digits are captured. If the digits overflow int, TryParse fails and the
        /// property keeps its previous value.
        /// </summary>
        private static readonly Regex ClientSupportLevelRegex = new Regex(@"CLIENT SUPPORT LEVEL = (\d+)");
        private static readonly Regex CooldownTextStartRegex = new Regex(@"COOLDOWN TEXT START = (\d+)");
        #endregion

        /// <summary>
        /// Set only by the parsing constructor. The parameterless constructor leaves it null and
        /// never reads.
        /// </summary>
        private readonly IFakeIntervalService _fakeIntervalService;
        private readonly List<CourseData> _courseDataList = new List<CourseData>();
        private readonly List<WorkoutText> _workoutTexts = new List<WorkoutText>();
        /// <summary>
        /// Filled once, after parsing, with whatever the fake interval service generates from
        /// _actualIntervalDataList. IntervalData returns this list rather than the raw file
        /// intervals.
        /// </summary>
        private readonly List<CourseIntervalData> _allIntervalDataList = new List<CourseIntervalData>();
        /// <summary>
        /// Intervals exactly as read from the file, in file order.
        /// </summary>
        private readonly List<CourseIntervalData> _actualIntervalDataList = new List<CourseIntervalData>();
        private readonly List<PeakPowerPhaseTarget> _peakPowerPhaseTargets = new List<PeakPowerPhaseTarget>();
        /// <summary>
        /// Keyed by the tick at which a mode begins. A later line for the same tick replaces the
        /// earlier mode.
        /// </summary>
        private readonly Dictionary<int, ITrainerMode> _trainerModes = new Dictionary<int, ITrainerMode>();

        public string Description { get; private set; }

        public string Units { get; private set; }

        public string Version { get; private set; }

        public ClientSupportLevel ClientSupportLevel { get; private set; }

        /// <summary>
        /// Each data line overwrites this, so it ends as the time of the last data line in file
        /// order, in seconds.
        /// </summary>
        public int TotalTicks { get; private set; }

        /// <summary>
        /// Stays int.MaxValue when the header has no COOLDOWN TEXT START line.
        /// </summary>
        public int RampTestCooldownTextStart { get; private set; } = int.MaxValue;

        /// <summary>
        /// Builds an empty reader with IsValid false and all lists empty. The factory returns it
        /// when a file fails to load.
        /// </summary>
        protected WorkoutFileReader()
        {
            IsValid = false;
        }

        /// <summary>
        /// Arguments are checked before Read runs, and Read runs here, so a derived constructor
        /// body sees fully parsed state. Malformed numbers or missing columns throw out of this
        /// constructor.
        /// </summary>
        protected WorkoutFileReader(IFakeIntervalService fakeIntervalService, string[] lines)
        {
            if (fakeIntervalService == null)
            {
                throw new ArgumentNullException(nameof(fakeIntervalService));
            }
            if (lines == null)
            {
                throw new ArgumentNullException(nameof(lines));
            }
            _fakeIntervalService = fakeIntervalService;
            Read(lines);
        }

        /// <summary>
        /// Lines before the first marker, and lines between an end marker and the next opening
        /// marker, fall into None and are ignored.
        /// </summary>
        private void Read(IEnumerable<string> lines)
        {
            var section = WorkoutFileSection.None;
            foreach (var line in lines)
            {
                var newSection = DetermineSection(line);

                if (WorkoutFileSection.NoChange != newSection)
                {
                    section = newSection;
                    continue;
                }

                switch (section)
                {
                    case WorkoutFileSection.None: break;
                    case WorkoutFileSection.Header: ParseHeaderLine(line); break;
                    case WorkoutFileSection.Data: ParseDataLine(line); break;
                    case WorkoutFileSection.Text: ParseTextLine(line); break;
                    case WorkoutFileSection.Interval: ParseIntervalLine(line); break;
                    case WorkoutFileSection.Mode: ParseModeLine(line); break;
                    case WorkoutFileSection.PeakPowerPhaseTarget: ParsePeakPowerPhaseTargetLine(line); break;
                    default:
                        continue;
                }
            }

            // Runs once after every section has been read, so the service sees all intervals and
            // data points whatever order the sections appear in.
            _allIntervalDataList.AddRange(_fakeIntervalService.Generate(_actualIntervalDataList, _courseDataList.ToArray()));

            // A file with no data lines, or whose last data time rounds to zero seconds, is marked
            // invalid.
            IsValid = TotalTicks > 0;
        }

        private void ParseHeaderLine(string line)
        {
            if (VersionRegex.IsMatch(line))
            {
                Version = VersionRegex.Matches(line)[0].Groups[1].Value;
            }

            if (UnitsRegex.IsMatch(line))
            {
                Units = UnitsRegex.Matches(line)[0].Groups[1].Value;
            }

            if (DescriptionRegex.IsMatch(line))
            {
                Description = DescriptionRegex.Matches(line)[0].Groups[1].Value;
            }

            int level;
            if (ClientSupportLevelRegex.IsMatch(line))
            {
                level = 0;
                // The parsed number is cast to the enum without a range check, so any int value is
                // stored.
                if (int.TryParse(ClientSupportLevelRegex.Matches(line)[0].Groups[1].Value, out level))
                {
                    this.ClientSupportLevel = (ClientSupportLevel)level;
                }
            }

            int rampTestCooldownTextStart;
            if (CooldownTextStartRegex.IsMatch(line) && int.TryParse(CooldownTextStartRegex.Matches(line)[0].Groups[1].Value, out rampTestCooldownTextStart))
            {
                this.RampTestCooldownTextStart = rampTestCooldownTextStart;
            }
        }

        /// <summary>
        /// Column 0 is a time in minutes and column 1 an FTP percent; the time becomes whole
        /// seconds. Example: '1.5\t75' gives Seconds 90 and FtpPercent 75. Two lines with the same
        /// time form a step, which the power queries treat specially.
        /// </summary>
        private void ParseDataLine(string line)
        {
            var cellValues = line.Split('\t');
            // Math.Round defaults to rounding halves to even, so a time of exactly 0.5 seconds
            // becomes 0.
            TotalTicks = (int)(Math.Round(double.Parse(cellValues[0], CultureInfo.InvariantCulture) * 60));

            _courseDataList.Add(new CourseData
            {
                Seconds = TotalTicks,
                FtpPercent = int.Parse(cellValues[1], CultureInfo.InvariantCulture),
            });
        }

        /// <summary>
        /// Only column 0 is required. Missing trailing columns take defaults: duration 8 ticks,
        /// offsets and font size 0, colour 0xFFFFFF. An eighth column is added to the start, so
        /// '100\tGo\t5\t0\t0\t0\t0x00FF00\t20' starts at 120.
        /// </summary>
        private void ParseTextLine(string line)
        {
            var cellValues = line.Split('\t');

             // Colour text has any '0x' removed and is read as hex, so '0x00FF00' yields 65280.
             // The default '0xFFFFFF' takes the same path and yields 16777215.
             var workoutText = new WorkoutText
             {
                 StartTicks = (cellValues.Length > 7 ? int.Parse(cellValues[0], CultureInfo.InvariantCulture) + int.Parse(cellValues[7], CultureInfo.InvariantCulture) : int.Parse(cellValues[0], CultureInfo.InvariantCulture)),
                 Text = cellValues.Length > 1 ? cellValues[1] : "",
                 DurationTicks = cellValues.Length > 2 ? int.Parse(cellValues[2], CultureInfo.InvariantCulture) : 8,
                 XOffset = cellValues.Length > 3 ? int.Parse(cellValues[3], CultureInfo.InvariantCulture) : 0,
                 YOffset = cellValues.Length > 4 ? int.Parse(cellValues[4], CultureInfo.InvariantCulture) : 0,
                 FontSize = cellValues.Length > 5 ? int.Parse(cellValues[5], CultureInfo.InvariantCulture) : 0,
                 FontColor = cellValues.Length > 6 ? int.Parse(cellValues[6].Replace("0x", string.Empty), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture) : int.Parse("0xFFFFFF".Replace("0x", string.Empty), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture)
             };
             // Entries with blank text are still stored and can still be returned by Text, but
             // they are flagged as not instructional.
             workoutText.IsInstructionalText = !string.IsNullOrWhiteSpace(workoutText.Text);
             _workoutTexts.Add(workoutText);
        }

        /// <summary>
        /// Columns are start, end and name. A fourth column of any content marks a test interval,
        /// while a line without the name column throws.
        /// </summary>
        private void ParseIntervalLine(string line)
        {
            var cellValues = line.Split('\t');
            _actualIntervalDataList.Add(new CourseIntervalData
            {
                Start = Int32.Parse(cellValues[0], CultureInfo.InvariantCulture),
                End = Int32.Parse(cellValues[1], CultureInfo.InvariantCulture),
                Name = cellValues[2],
                TestInterval = cellValues.Length > 3,
            });
        }

        /// <summary>
        /// Columns are start tick, mode kind and value. 'slope' casts the value to StandardLevel
        /// and 'erg' casts it to ushort. Any other kind is dropped before the tick column is even
        /// parsed.
        /// </summary>
        private void ParseModeLine(string line)
        {
            var cellValues = line.Split('\t');
            ITrainerMode mode;
            switch (cellValues[1].ToLowerInvariant())
            {
                case "slope":
                    mode = new StandardMode((StandardLevel)int.Parse(cellValues[2], CultureInfo.InvariantCulture));
                    break;

                case "erg":
                    mode = new ErgMode((ushort)int.Parse(cellValues[2], CultureInfo.InvariantCulture));
                    break;

                default:
                    return;
            }

            var ticks = int.Parse(cellValues[0], CultureInfo.InvariantCulture);
            if (_trainerModes.ContainsKey(ticks))
            {
                _trainerModes[ticks] = mode;
                return;
            }

            _trainerModes.Add(ticks, mode);
        }

        /// <summary>
        /// Columns are 'startTick,endTick' and 'startAngle,endAngle' in degrees, e.g.
        /// '10,20\t45.5,90'. Lines with fewer than two tab columns are skipped, but a column
        /// without a comma throws.
        /// </summary>
        private void ParsePeakPowerPhaseTargetLine(string line)
        {
            var cellValues = line.Split('\t');
            if (cellValues.Length < 2)
            {
                return;
            }

            var tickRange = cellValues[0].Split(',');
            var tickRangePair = Tuple.Create(
                int.Parse(tickRange[0], CultureInfo.InvariantCulture),
                int.Parse(tickRange[1], CultureInfo.InvariantCulture)
            );

            var angleRange = cellValues[1].Split(',');
            var angleRangePair = Tuple.Create(
                float.Parse(angleRange[0], CultureInfo.InvariantCulture),
                float.Parse(angleRange[1], CultureInfo.InvariantCulture)
            );

            _peakPowerPhaseTargets.Add(new PeakPowerPhaseTarget()
            {
                StartTick = tickRangePair.Item1,
                EndTick = tickRangePair.Item2,
                StartAngleDegrees = angleRangePair.Item1,
                EndAngleDegrees = angleRangePair.Item2
            });
        }

        /// <summary>
        /// Returns NoChange for content lines so Read keeps the current section. An end marker maps
        /// to None.
        /// </summary>
        private static WorkoutFileSection DetermineSection(string line)
        {
            if (SectionEnd.IsMatch(line))
            {
                return WorkoutFileSection.None;
            }

            if (HeaderBegin.IsMatch(line))
            {
                return WorkoutFileSection.Header;
            }

            if (DataBegin.IsMatch(line))
            {
                return WorkoutFileSection.Data;
            }

            if (TextBegin.IsMatch(line))
            {
                return WorkoutFileSection.Text;
            }

            if (IntervalBegin.IsMatch(line))
            {
                return WorkoutFileSection.Interval;
            }

            if (PeakPowerPhaseTargetsBegin.IsMatch(line))
            {
                return WorkoutFileSection.PeakPowerPhaseTarget;
            }

            if (ModeBegin.IsMatch(line))
            {
                return WorkoutFileSection.Mode;
            }

            return WorkoutFileSection.NoChange;
        }

        /// <summary>
        /// Clamps to TotalTicks, so any later time is answered with the value at the last data
        /// time.
        /// </summary>
        public double[] TargetPowerPercent(int ticks)
        {
            ticks = Math.Min(ticks, TotalTicks);
            var courseData = _courseDataList;
            return TargetPowerPercentForCourseData(ticks, courseData);
        }

        /// <summary>
        /// Returns two values when exactly two points sit at ticks: the percents either side of a
        /// step, in list order. Otherwise it returns one value: 0 before the first point, the last
        /// percent after the last point, and linear interpolation between points. Example: with
        /// (60,50) and (120,100), tick 90 gives slope 50/60 and 75.
        /// </summary>
        public static double[] TargetPowerPercentForCourseData<T>(int ticks, List<T> courseDataList) where T : ICourseData
        {
            var courseData = courseDataList.Where(cd => cd.Seconds == ticks).ToArray();
            if (courseData.Count() == 2)
            {
                return courseData.Select(cd => (double)cd.FtpPercent).ToArray();
            }

            // FindLast and Find pick the neighbouring points only while the list is in ascending
            // time order.
            var beforePoint = courseDataList.FindLast(cd => cd.Seconds <= ticks);
            var afterPoint = courseDataList.Find(cd => cd.Seconds >= ticks);
            if (beforePoint == null)
            {
                return new double[] { 0 };
            }

            if (afterPoint == null)
            {
                return new[] { (double)beforePoint.FtpPercent };
            }
            // Three or more points at the same tick skip the pair case and end here, returning the
            // first of them.
            if (afterPoint.Seconds == ticks)
            {
                return new[] { (double)afterPoint.FtpPercent };
            }

            if (beforePoint.Seconds == ticks)
            {
                return new[] { (double)beforePoint.FtpPercent };
            }

            var slope = (double)(afterPoint.FtpPercent - beforePoint.FtpPercent) / (afterPoint.Seconds - beforePoint.Seconds);
            var yIntercept = beforePoint.FtpPercent - slope * beforePoint.Seconds;
            return new[] { slope * ticks + yIntercept };
        }

        /// <summary>
        /// Returns the first text in file order whose window, from StartTicks up to but excluding
        /// StartTicks + DurationTicks, holds ticks. Where texts overlap, the earlier one wins. With
        /// no match it returns WorkoutText.Empty, never null.
        /// </summary>
        public IWorkoutText Text(int ticks)
        {
            var result = _workoutTexts.Find(wt => wt.StartTicks <= ticks && (wt.StartTicks + wt.DurationTicks) > ticks);
            return result ?? WorkoutText.Empty;
        }

        /// <summary>
        /// Each call builds a new array, so callers cannot add or remove entries in the reader's
        /// lists through it.
        /// </summary>
        public ICourseData[] CourseData()
        {
            return _courseDataList.Cast<ICourseData>().ToArray();
        }

        public ICourseIntervalData[] IntervalData()
        {
            return _allIntervalDataList.Cast<ICourseIntervalData>().ToArray();
        }

        public PeakPowerPhaseTarget[] PeakPowerPhaseTargets()
        {
            return _peakPowerPhaseTargets.ToArray();
        }

        /// <summary>
        /// Both ends are inclusive, so a target spanning 10,20 matches ticks 10 through 20. The
        /// first match in file order wins, and null is returned when no target covers the tick.
        /// </summary>
        public PeakPowerPhaseTarget PeakPowerPhaseTarget(int tick)
        {
            return _peakPowerPhaseTargets.FirstOrDefault(x => x.StartTick <= tick && !(x.EndTick < tick));
        }

        /// <summary>
        /// Averages the per-second targets from CourseDataVerbose and scales by the last sample's
        /// second divided by 1000. Example: an average of 80 with a last second of 1799 gives
        /// 143.92. At least one data point is needed, since CourseDataVerbose reads the first.
        /// </summary>
        public float AverageFtpPercent()
        {
            var courseData = CourseDataVerbose();
            var result = courseData.Average(x => x.FtpPercent) * courseData.Last().Seconds / 1000;
            return result;
        }

        /// <summary>
        /// Gives the value at seconds on the line through both points: with (0,50) and (60,80),
        /// second 30 yields 0.5 * 30 + 50 = 65. Equal times use slope 1 and equal percents use
        /// slope 0.
        /// </summary>
        private static float CalculateYIntercept(ICourseData point1, ICourseData point2, int seconds)
        {
            float relativeSlope;
            var ftpPercent = point2.FtpPercent - point1.FtpPercent;
            var secondsMark = point2.Seconds - point1.Seconds;
            if (secondsMark == 0)
            {
                //Step
                relativeSlope = 1;
            }
            else if (ftpPercent == 0)
            {
                //Flat
                relativeSlope = 0;
            }
            else
            {
                relativeSlope = (float)ftpPercent / (float)secondsMark;
            }
            return relativeSlope * (seconds - point1.Seconds) + point1.FtpPercent;
        }

        /// <summary>
        /// Expands the course points into one sample per second up to TotalTicks - 1. Example:
        /// (0,50),(60,80),(60,100),(120,100) with TotalTicks 120 gives (0,50) twice, 50.5 to 79.5
        /// for seconds 1 to 59, the step sample (60,100), then 100 for seconds 60 to 119. That is
        /// 122 samples in all.
        /// </summary>
        public ICourseDataVerbose[] CourseDataVerbose()
        {
            var courseData = CourseData();
            var result = new List<ICourseDataVerbose>();
            var currentSeconds = 0;
            var nextCourseDataIndex = 1;
            var from = new CourseData { FtpPercent = courseData[0].FtpPercent, Seconds = courseData[0].Seconds };
            result.Add(new CourseDataVerbose { FtpPercent = from.FtpPercent, Seconds = from.Seconds });
            // Stops once currentSeconds reaches TotalTicks - 1, so a total of 0 or 1 yields only
            // the first point.
            while (currentSeconds < (TotalTicks - 1))
            {
                var to = new CourseData { FtpPercent = courseData[nextCourseDataIndex].FtpPercent, Seconds = courseData[nextCourseDataIndex].Seconds };
                // currentSeconds carries over between segments, so each segment resumes where the
                // previous one stopped. A step segment has nothing left to emit here.
                for (; currentSeconds < courseData[nextCourseDataIndex].Seconds; currentSeconds++)
                {
                    result.Add(new CourseDataVerbose
                    {
                        FtpPercent = CalculateYIntercept(from, to, currentSeconds),
                        Seconds = currentSeconds
                    });
                }

                // A step gets one extra sample at its own second carrying the new percent; the old
                // percent at that second is never emitted.
                if (from.Seconds == to.Seconds)
                {
                    result.Add(new CourseDataVerbose { FtpPercent = to.FtpPercent, Seconds = from.Seconds });
                }

                from = to;
                nextCourseDataIndex++;
            }

            return result.ToArray();
        }

        /// <summary>
        /// Exact-tick lookup: a mode is returned only on the tick where it begins, and null on
        /// every other tick.
        /// </summary>
        public ITrainerMode ModeData(int ticks)
        {
            ticks = Math.Min(ticks, TotalTicks);
            return !_trainerModes.ContainsKey(ticks) ? null : _trainerModes[ticks];
        }

        /// <summary>
        /// Empty lines are dropped, but lines holding only spaces or tabs are kept and reach the
        /// parsers.
        /// </summary>
        public static string[] ToLines(string workoutFileContent)
        {
            return workoutFileContent.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        public bool IsValid { get; protected set; }

        /// <summary>
        /// Joins with the platform newline, so the result may use different line endings from the
        /// text ToLines split.
        /// </summary>
        public static string ToFileContents(string[] lines)
        {
            return string.Join(Environment.NewLine, lines);
        }

        public enum ValidationResult
        {
            Succesful,
            SuccessfulButInputIsCorrupted,
        }

        /// <summary>
        /// Finds the first line starting with [END MODE DATA]. If that line carries extra text, or
        /// any non-blank line follows it, the array is cut right after it and the line is reset to
        /// exactly the marker, replacing the caller's array through ref. Arrays without the marker,
        /// or with only blank lines after an exact marker, come back unchanged as Succesful.
        /// </summary>
        public static ValidationResult ValidateOrRepairLines(ref string[] lines)
        {
            int indexOfEndModeData = -1;
            bool isCorrupted = false;
            bool reachedEndModeData = false;

            for (int i = 0; i < lines.Length; i++)
            {
                // Tested before the marker check, so a second end marker also counts as trailing
                // content.
                if (reachedEndModeData && !string.IsNullOrWhiteSpace(lines[i]))
                {
                    isCorrupted = true;
                    break;
                }

                if (lines[i].StartsWith("[END MODE DATA]"))
                {
                    reachedEndModeData = true;
                    indexOfEndModeData = i;

                    if(!string.Equals(lines[i], "[END MODE DATA]", StringComparison.Ordinal))
                    {
                        isCorrupted = true;
                        break;
                    }
                }
            }

            if (isCorrupted)
            {
                Array.Resize(ref lines, indexOfEndModeData + 1);
                lines[indexOfEndModeData] = "[END MODE DATA]";
                return ValidationResult.SuccessfulButInputIsCorrupted;
            }

            return ValidationResult.Succesful;
        }
    }
}
