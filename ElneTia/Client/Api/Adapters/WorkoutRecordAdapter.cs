/*
 * Converts workout records between the server sync model and the local entity, in both directions.
 * Downloading copies the scalar fields. When the model carries a data package, it also rebuilds
 * course points, workout points, intervals and extend intervals, writes them to a local record
 * file through the file service, and renders one chart image. Uploading copies the fields back,
 * narrowing both FTP values to short. It then reads that stored file to build the package, the
 * real intervals and the summary figures. The upload therefore depends on the file written for the
 * entity by an earlier download or by other code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElneTia.Client.Api.Adapters.V1;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;
using ElneTia.Interfaces;
using ElneTia.Model;
using ElneTia.Model.V3;
using ElneTia.Shared.Services.Domain;
using ElneTia.Shared.Services.Extensions;
using ElneTia.Shared.Services.Interfaces;
using ElneTia.Utilities;
using WorkoutRecord = ElneTia.Client.Domain.WorkoutRecord;
using IntervalModel = ElneTia.Model.V3.IntervalModel;

namespace ElneTia.Client.Api.Adapters
{
  public class WorkoutRecordAdapter : SyncAdapter<WorkoutRecord, WorkoutRecordModel>
  {
    /// <summary>
    /// Throws ArgumentNullException for any null dependency checked here; accessor is passed
    /// straight to the base.
    /// </summary>
    public WorkoutRecordAdapter(IAccessor accessor, IMasterAdapter adapter, WorkoutRecordFileService fileService, IWorkoutRecordFileReader workoutRecordFileReader, IJsonConvert jsonConvert, IFakeIntervalService fakeIntervalService, IChartImageService chartImageService, IImageSizeService sizeService, IFileLogger fileLogger)
      : base(accessor)
    {
      if (workoutRecordFileReader == null) throw new ArgumentNullException(nameof(workoutRecordFileReader));
      if (fileLogger == null) throw new ArgumentNullException(nameof(fileLogger));

      _adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
      _chartImageService = chartImageService ?? throw new ArgumentNullException(nameof(chartImageService));
      _fakeIntervalService = fakeIntervalService ?? throw new ArgumentNullException(nameof(fakeIntervalService));
      _fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
      _jsonConvert = jsonConvert ?? throw new ArgumentNullException(nameof(jsonConvert));
      // The wrapper is tagged with this adapter's type and is the writer GetCourseData logs
      // through.
      _logWriter = new FileLogWriter(fileLogger, GetType());
      _sizeService = sizeService ?? throw new ArgumentNullException(nameof(sizeService));
    }

    /// <summary>
    /// Download direction: a missing OriginalFtp is rejected, but an Ftp or OriginalFtp that fails
    /// the range check is only logged and still copied.
    /// </summary>
    protected override async Task Adapt(WorkoutRecordModel model, WorkoutRecord entity)
    {
      if (!model.OriginalFtp.HasValue) throw new ArgumentException("Server model's OriginalFtp can not be null.", nameof(model));

      // HotFix check to log in case of Ftp being out of range
      if (!Calculations.IsFtpValid(model.Ftp))
      {
        var message = "Server model's Ftp is not valid.";
        LogWriter.WriteLine(message + $" Ftp:{model.Ftp}, WorkoutRecord:{model.Id}");
      }

      // HotFix check to log in case of OriginalFtp being out of range
      if (!Calculations.IsFtpValid(model.OriginalFtp.Value))
      {
        var message = "Server model's OriginalFtp is not valid.";
        LogWriter.WriteLine(message + $" Ftp:{model.Ftp}, WorkoutRecordGuid:{model.Id}");
      }

      // The Guid is stored as a lowercase string; the upload turns it back into a Guid with
      // Guid.Parse.
      entity.Id = model.Id.ToString().ToLowerInvariant();
      // A missing server value becomes 0 here rather than null, and the same holds for Kj and
      // NormalizedPower.
      entity.AveragePower = (int?) (model.AveragePower ?? 0);
      entity.ClientSupportLevel = model.ClientSupportLevel; // if this value changes, we should consider resizing the picture that we generate & store
      // Only the kind is relabelled as UTC; the clock value is kept, so 10:00 Unspecified becomes
      // 10:00 Utc.
      entity.DateTime = DateTime.SpecifyKind(model.DateTime, DateTimeKind.Utc);
      entity.Ftp = model.Ftp;
      entity.OriginalFtp = model.OriginalFtp.Value;
      entity.IntensityFactor = model.IntensityFactor;
      entity.IsFavorite = model.IsFavorite;
      // The upload rebuilds OutsideInfo only when this flag is set.
      entity.IsOutside = model.OutsideInfo is object;
      entity.Kj = (int?) (model.Kj ?? 0);
      entity.MemberId = model.MemberId;
      entity.NormalizedPower = (int?) (model.NormalizedPower ?? 0);
      entity.Notes = model.Notes;
      entity.PowerSource = model.PowerSource;
      entity.Tss = model.Tss;
      entity.Updated = model.Updated;
      entity.VersionApp = model.AppVersion;
      entity.VersionOs = model.Os;
      entity.WorkoutId = model.WorkoutId;
      // Whole seconds only: a duration of 90.7 s is stored as 90.
      entity.TotalTicks = (int) model.Duration.TotalSeconds;
      entity.Distance = model.Distance;

      if (model.OutsideInfo is object)
      {
        var info = model.OutsideInfo;
        entity.OutsideActiveDuration = info.ActiveDuration;
        entity.OutsideElevationGain = info.ElevationGain;
        entity.OutsideSpeedAvg = info.AverageSpeed;
        entity.OutsideSpeedMax = info.MaxSpeed;
        entity.OutsideWorkoutName = info.WorkoutName;
      }

      // Without Data, no record file and no image are written for this entity.
      if (model.Data is object)
      {
        var data = model.Data;

        // The FTP used for the course points is read from the entity, after Ftp and OriginalFtp
        // have been copied onto it above.
        var courseData = GetCourseData(data.WorkoutFilePoints, entity.FtpFor().CourseData());
        var workoutData = data.WorkoutDataPoints.Select(w => _adapter.Get<WorkoutPointModel, WorkoutData>(w)).ToArray();
        // A missing extend interval list becomes an empty array; each entry comes in as applied
        // and not undone.
        var intervals = data.ExtendIntervals?.Select(Adapt).ToArray() ?? new ExtendInterval[0];

        // Set only for outside rides with at least one point that has latitude, longitude and
        // altitude together.
        entity.HasPathCoordinates = model.OutsideInfo is object && data.WorkoutDataPoints.Any(x => x.Latitude.HasValue && x.Longitude.HasValue && x.Altitude.HasValue);
        var mapping = model.Intervals.Select(Adapt).ToArray();
        // The fake interval service combines the real intervals with the course points; the upload
        // later keeps only the non-fake entries of this result.
        var courseIntervalData = _fakeIntervalService.Generate(mapping, courseData);
        // The record file is written before the image is generated.
        await _fileService.WriteAsync(new WorkoutRecordFile(entity, workoutData, mapping, courseData, courseIntervalData, intervals));
        // Indoor rides take the image length from the last course point's Seconds and skip the
        // image when there are no course points. Outside rides use the model duration and always
        // render one. Only one size is requested, so the first PNG is the one written.
        if (model.OutsideInfo is null)
        {
          if (courseData.Any())
          {
            var totalTime = courseData.Last().Seconds;
            await _fileService.WriteImageAsync(entity, _chartImageService.GeneratePngs(totalTime, new[] { _sizeService.CareerImageParameters.Size }, courseData, entity.OriginalFtp, entity.CurrentFtp, workoutData).Values.First());
          }
        }
        else
        {
          await _fileService.WriteImageAsync(entity, _chartImageService.GeneratePngs((int) model.Duration.TotalSeconds, new[] { _sizeService.CareerImageParameters.Size }, courseData, entity.OriginalFtp, entity.CurrentFtp, workoutData).Values.First());
        }
      }
    }

    /// <summary>
    /// Upload direction: an FTP that fits in a short but fails IsFtpValid is logged and still sent,
    /// e.g. 5000. One beyond the Int16 range, e.g. 40000, throws here, before the casts below.
    /// </summary>
    protected override Task Adapt(WorkoutRecord entity, WorkoutRecordModel model)
    {
      // HotFix check to log in case of Ftp being out of range
      if (!Calculations.IsFtpValid(entity.Ftp))
      {
        var message = "Client entity's Ftp is not valid.";
        LogWriter.WriteLine(message + $" Ftp:{entity.Ftp}, WorkoutRecord:{entity.Id}");
        if (entity.Ftp > short.MaxValue || entity.Ftp < short.MinValue)
        {
          // we need to halt the upload process because we'll just throw an overflow exception a little later
          throw new ArgumentException("Client entity's Ftp is out of range of Int16.", nameof(entity));
        }
      }

      // HotFix check to log in case of OriginalFtp being out of range
      if (!Calculations.IsFtpValid(entity.OriginalFtp))
      {
        var message = "Client entity's OriginalFtp is not valid.";
        LogWriter.WriteLine(message + $" OriginalFtp:{entity.OriginalFtp}, WorkoutRecord:{entity.Id}");
        if (entity.OriginalFtp > short.MaxValue || entity.OriginalFtp < short.MinValue)
        {
          // we need to halt the upload process because we'll just throw an overflow exception a little later
          throw new ArgumentException("Client entity's OriginalFtp is out of range of Int16.", nameof(entity));
        }
      }

      // Throws FormatException if the stored Id is not a GUID string.
      model.Id = Guid.Parse(entity.Id);
      model.AveragePower = entity.AveragePower;
      model.ClientSupportLevel = entity.ClientSupportLevel;
      model.DateTime = entity.DateTime;
      model.Ftp = (short)entity.Ftp;
      model.OriginalFtp = (short)entity.OriginalFtp;
      model.IntensityFactor = entity.IntensityFactor;
      model.IsFavorite = entity.IsFavorite;
      model.Kj = entity.Kj;
      model.MemberId = entity.MemberId;
      model.Notes = entity.Notes;
      model.NormalizedPower = entity.NormalizedPower;
      model.PowerSource = entity.PowerSource;
      model.Tss = entity.Tss;
      model.Updated = entity.Updated;
      model.AppVersion = entity.VersionApp;
      model.Os = entity.VersionOs;
      model.WorkoutId = entity.WorkoutId;
      model.Duration = TimeSpan.FromSeconds(entity.TotalTicks);
      model.Distance = entity.Distance;

      if (entity.IsOutside)
      {
        model.OutsideInfo = new OutsideInfoModel
        {
          ActiveDuration = entity.OutsideActiveDuration,
          ElevationGain = entity.OutsideElevationGain,
          AverageSpeed = entity.OutsideSpeedAvg,
          MaxSpeed = entity.OutsideSpeedMax,
          WorkoutName = entity.OutsideWorkoutName
        };
      }

      // Packages, intervals and, where present, summary figures come from the local record file;
      // these may replace the values copied above.
      return AdaptLocalData(entity, model);
    }

    /// <summary>
    /// Server extend intervals are taken as already applied and never undone.
    /// </summary>
    private ExtendInterval Adapt(ExtendIntervalModel model) => new ExtendInterval {Applied = true, Undo = false, Duration = model.Duration, Start = model.Start};

    /// <summary>
    /// Missing server figures become 0, and the server Description becomes the interval name.
    /// </summary>
    private static IntervalData Adapt(IntervalModel model) => new IntervalData
    {
      AverageCadence = model.AverageCadence ?? 0,
      AverageHeartRate = model.AverageHeartRate ?? 0,
      AverageTargetPower = model.AverageTargetPower ?? 0,
      AveragePower = model.AveragePower ?? 0,
      Name = model.Description,
      End = model.EndTick,
      Kilojoules = model.Kj ?? 0,
      NormalizedPower = model.NormalizedPower ?? 0,
      Start = model.StartTick,
      TrainingStressScore = model.Tss ?? 0,
    };

    /// <summary>
    /// Points are sent in time order, whatever their order in the file; WeightedDataList is the
    /// same array as DataList.
    /// </summary>
    private Task AdaptLocalData(WorkoutRecord entity, WorkoutRecordModel model)
    {
      var file = _fileService.Read(entity);

      var package = new JsonPackageModel
      {
        WorkoutFilePoints = file.CourseData.OrderBy(w => w.Seconds).Select(w => _adapter.Get<CourseDataBundle, SimpleFilePointModel>(new CourseDataBundle {CourseData = w, Ftp = entity.FtpFor().CourseData()})).ToArray(),
        DataList = file.WorkoutData.OrderBy(w => w.Ticks).Select(w => _adapter.Get<WorkoutData, WorkoutDataModel>(w)).ToArray()
      };
      package.WeightedDataList = package.DataList;
      package.ExtendIntervals = GetExtendIntervalModels(file);
      model.Package = package;
      model.Intervals = GetIntervalModels(file);

      var workoutInterval = file.WorkoutInterval;
      // Without a whole-workout interval in the file, the entity's summary figures stay on the
      // model and the task yields false; otherwise they are overwritten below and it yields true.
      if (workoutInterval is null) return Task.FromResult(false);

      model.AveragePower = workoutInterval.AveragePower;
      model.Distance = workoutInterval.Distance;
      model.Kj = workoutInterval.Kilojoules;
      model.Tss = workoutInterval.TrainingStressScore;
      model.IntensityFactor = workoutInterval.IntensityFactor;
      model.NormalizedPower = workoutInterval.NormalizedPower;

      if (!entity.IsOutside)
      {
        // implemented so that we can track errors where extra ticks can be in the race record
        var max  = file.WorkoutData.Select(x => x.Ticks).DefaultIfEmpty().Max();
        var max2 = file.CourseData.Select(x => x.Seconds).DefaultIfEmpty().Max();
        if (max > max2)
        {
          LogWriter.WriteLine($"Found extra ticks. WorkoutRecordId: {file.WorkoutRecord?.Id}, WorkoutId: {file.WorkoutRecord?.WorkoutId}, Workout Total Ticks [{file.TotalTicksInWorkout}], WorkoutRecord Total Ticks: [{file.WorkoutRecord?.TotalTicks}]", true);
        }
      }

      return Task.FromResult(true);
    }

    /// <summary>
    /// Returns an empty array and logs when the list is null or empty. One bundle carrying the FTP
    /// is reused for every point, and each loop adds whatever CourseData Load left in it.
    /// </summary>
    private CourseData[] GetCourseData(IList<SimpleFilePointModel> models, int ftp)
    {
      var collection = new List<CourseData>();
      if (models is null || !models.Any())
      {
        _logWriter.WriteLine("No WorkoutFilePoints were in the JSON.");
        return collection.ToArray();
      }

      var bundle = new CourseDataBundle {Ftp = ftp};
      foreach (var model in models)
      {
        _adapter.Load(model, bundle);
        collection.Add(bundle.CourseData);
      }

      return collection.ToArray();
    }

    private IntervalModel[] GetIntervalModels(WorkoutRecordFile file)
    {
      // Stored intervals are keyed by start, end and name; a duplicate triple makes ToDictionary
      // throw. An empty WorkoutData makes Max throw InvalidOperationException.
      var map     = file.IntervalData.ToDictionary(x => new {x.Start, x.End, x.Name}, x => x);
      var maxTick = file.WorkoutData.Max(x => x.Ticks);
      return file.CourseIntervalData.Where(x => x.IsFake is false).Select(x =>
      {
        // Each non-fake course interval must match a stored interval by the same triple, or the
        // lookup throws KeyNotFoundException.
        var d = map[new {x.Start, x.End, x.Name}];
        return new IntervalModel
        {
          AverageCadence = d.AverageCadence,
          AverageHeartRate = d.AverageHeartRate,
          AverageTargetPower = d.AverageTargetPower,
          AveragePower = d.AveragePower,
          Description = d.Name,
          Duration = TimeSpan.FromSeconds(Math.Max(Math.Min(d.End, maxTick) - d.Start, 0)),
          EndTick = d.End,
          Kj = (int) Math.Round(d.Kilojoules),
          NormalizedPower = d.NormalizedPower,
          StartTick = d.Start,
          Tss = d.TrainingStressScore,
          TypeId = d.IsWorkoutInterval() ? 0 : 1
        };
      }).ToArray();
    }

    private ExtendIntervalModel[] GetExtendIntervalModels(WorkoutRecordFile file)
    {
      // A single undone interval stops the whole upload; nothing is sent partially.
      if (file.ExtendIntervalData.Any(x => x.Undo)) throw new Exception("Cannot sync undo intervals to the server");
      return file.ExtendIntervalData.Select(x => new ExtendIntervalModel
      {
        Duration = x.Duration,
        Start = x.Start
      }).ToArray();
    }
    private readonly IMasterAdapter _adapter;
    private readonly IChartImageService _chartImageService;
    private readonly IFakeIntervalService _fakeIntervalService;
    private readonly WorkoutRecordFileService _fileService;
    /// <summary>
    /// Used only by GetCourseData; the other log lines go through the inherited LogWriter.
    /// </summary>
    private readonly FileLogWriter _logWriter;
    private readonly IJsonConvert _jsonConvert;
    private readonly IImageSizeService _sizeService;
  }
}
