/*
 * Converts a WorkoutDataBundle to a JsonFullStoragePackageModel and back. Course points map to
 * WorkoutFilePoints and samples to WorkoutDataPoints. The work is done by static converters that
 * receive the adapter instance and use its master adapter for each item. Toward the model, course
 * points are sorted by Seconds and samples by Ticks. Coming back, items keep the model's order.
 * Reading course points needs the bundle's Ftp and writes to a file log when the JSON holds none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Adapter;
using ElneTia.Interfaces;
using ElneTia.Lookup;
using ElneTia.Model;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Api.Adapters.V1
{
    public class WorkoutDataBundleJsonAdapter : BasicLookupAdapter<WorkoutDataBundleJsonAdapter, WorkoutDataBundle, JsonFullStoragePackageModel>
    {
        private readonly IMasterAdapter _adapter;

        private readonly FileLogWriter _logWriter;

        public WorkoutDataBundleJsonAdapter(BasicLookup<JsonFullStoragePackageModel, WorkoutDataBundle> lookupLeft, BasicLookup<WorkoutDataBundle, JsonFullStoragePackageModel> lookupRight, IMasterAdapter adapter, IFileLogger logger) : base(lookupLeft, lookupRight)
        {
            // The logger is checked first, so a null logger throws even when the master adapter is
            // also null.
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            _adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
            // The writer is tagged with the runtime type, which is a subclass's type if one is
            // used.
            _logWriter = new FileLogWriter(logger, GetType());
        }

        static WorkoutDataBundleJsonAdapter()
        {
            Map(bundle => bundle.CourseData, model => model.WorkoutFilePoints).ConvertLeftToRight(ConvertCourseData).ConvertRightToLeft(ConvertSimpleFilePointModels);
            Map(bundle => bundle.WorkoutData, model => model.WorkoutDataPoints).ConvertLeftToRight(ConvertWorkoutData).ConvertRightToLeft(ConvertWorkoutPointModels);
        }

        private static SimpleFilePointModel[] ConvertCourseData(WorkoutDataBundleJsonAdapter adapter, IEnumerable<CourseData> data, WorkoutDataBundle workoutDataBundle, JsonFullStoragePackageModel model)
        {
            // Every point is paired with the bundle's Ftp before conversion, and points are
            // ordered ascending by Seconds.
            return data.OrderBy(w => w.Seconds).Select(w => adapter._adapter.Get<CourseDataBundle, SimpleFilePointModel>(new CourseDataBundle { CourseData = w, Ftp = workoutDataBundle.Ftp })).ToArray();
        }

        /// <summary>
        /// In this direction the model argument comes before the bundle argument, the reverse of
        /// ConvertCourseData.
        /// </summary>
        private static CourseData[] ConvertSimpleFilePointModels(WorkoutDataBundleJsonAdapter adapter, IList<SimpleFilePointModel> models, JsonFullStoragePackageModel model, WorkoutDataBundle workoutDataBundle)
        {
            var courseData = new List<CourseData>();

            // A null or empty list yields an empty array rather than null or an exception, and a
            // line is logged.
            if (models == null || !models.Any())
            {
                adapter._logWriter.WriteLine("No WorkoutFilePoints were in the JSON.");
            }
            else
            {
                // One bundle is reused for every point, and its Ftp is read from the bundle
                // argument, so that Ftp must already be set before this conversion runs.
                var courseDataBundle = new CourseDataBundle { Ftp = workoutDataBundle.Ftp };

                foreach (var point in models)
                {
                    // Load fills the reused bundle from the point, and the CourseData it leaves
                    // there is collected on the next line.
                    adapter._adapter.Load(point, courseDataBundle);
                    courseData.Add(courseDataBundle.CourseData);
                }
            }

            return courseData.ToArray();
        }

        private static WorkoutPointModel[] ConvertWorkoutData(WorkoutDataBundleJsonAdapter adapter, WorkoutData[] data)
        {
            // Samples are sorted by Ticks so the stored points are chronological.
            return data.OrderBy(w => w.Ticks).Select(w => adapter._adapter.Get<WorkoutData, WorkoutPointModel>(w)).ToArray();
        }

        private static WorkoutData[] ConvertWorkoutPointModels(WorkoutDataBundleJsonAdapter adapter, IEnumerable<WorkoutPointModel> models)
        {
            return models.Select(w => adapter._adapter.Get<WorkoutPointModel, WorkoutData>(w)).ToArray();
        }
    }
}
