/*
 * Converts a WorkoutDataBundle to a JsonPackageModel and back. Course points and workout samples
 * are converted one item at a time by the injected master adapter, which picks the adapter for
 * each item type. Toward the model, course points are sorted by Seconds and paired with the
 * bundle's FTP, and samples are sorted by Ticks. Coming back, items keep the model's order. A hook
 * registered with After then points WeightedDataList at the converted DataList.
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
    public class WorkoutDataBundleAdapter : BasicLookupAdapter<WorkoutDataBundleAdapter, WorkoutDataBundle, JsonPackageModel>
    {
        private readonly IMasterAdapter _adapter;

        public WorkoutDataBundleAdapter(BasicLookup<JsonPackageModel, WorkoutDataBundle> lookupLeft, BasicLookup<WorkoutDataBundle, JsonPackageModel> lookupRight, IMasterAdapter adapter) : base(lookupLeft, lookupRight)
        {
            _adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
        }

        static WorkoutDataBundleAdapter()
        {
            // q is the source bundle here, and its Ftp is attached to every course point.
            Map(bundle => bundle.CourseData, model => model.WorkoutFilePoints).ConvertLeftToRight((adapter, d, q, model) => adapter.ConvertCourseData(d, q.Ftp)).ConvertRightToLeft((adapter, d) => adapter.ConvertSimpleFilePointModels(d));
            Map(bundle => bundle.WorkoutData, model => model.DataList).ConvertLeftToRight((adapter, d) => adapter.ConvertWorkoutData(d)).ConvertRightToLeft((adapter, d) => adapter.ConvertWorkoutPointModels(d));
            After(CopyWeightedData);
        }

        /// <summary>
        /// Sorting is ascending and stable, so points at 30, 0 and 60 seconds come out as 0, 30,
        /// 60, and ties keep their input order.
        /// </summary>
        private SimpleFilePointModel[] ConvertCourseData(CourseData[] data, int ftp)
        {
            // Each point is wrapped with the FTP in a new CourseDataBundle because the master
            // adapter converts that pair rather than the bare point.
            return data.OrderBy(w => w.Seconds).Select(w => _adapter.Get<CourseDataBundle, SimpleFilePointModel>(new CourseDataBundle { CourseData = w, Ftp =  ftp})).ToArray();
        }

        private CourseData[] ConvertSimpleFilePointModels(IEnumerable<SimpleFilePointModel> models)
        {
            return models.Select(w => _adapter.Get<SimpleFilePointModel, CourseData>(w)).ToArray();
        }

        private WorkoutDataModel[] ConvertWorkoutData(WorkoutData[] data)
        {
            // Samples are ordered by Ticks so the model's list is chronological whatever order the
            // bundle held.
            return data.OrderBy(w => w.Ticks).Select(w => _adapter.Get<WorkoutData, WorkoutDataModel>(w)).ToArray();
        }

        private WorkoutData[] ConvertWorkoutPointModels(IEnumerable<WorkoutDataModel> models)
        {
            return models.Select(w => _adapter.Get<WorkoutDataModel, WorkoutData>(w)).ToArray();
        }

        private static void CopyWeightedData(WorkoutDataBundle bundle, JsonPackageModel model)
        {
            // This assigns the same reference, so both properties share one array and any change
            // to its elements shows through both.
            model.WeightedDataList = model.DataList;
        }
    }
}
