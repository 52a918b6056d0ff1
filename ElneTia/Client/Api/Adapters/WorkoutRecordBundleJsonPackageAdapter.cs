/*
 * Converts between a workout record bundle and its JSON package model in both directions. The
 * static constructor registers the mappings once for the type: course data to workout file points
 * and workout data to the data list. Each mapping has a converter for each direction that receives
 * the adapter instance, and an After step fills the weighted data list. The per-item work goes to
 * the injected IMasterAdapter.
 */
using System;
using System.Linq;
using ElneTia.Adapter;
using ElneTia.Lookup;
using ElneTia.Model;
using ElneTia.Shared.Services.Domain;
using CourseData =
    ElneTia.Shared.Services.Domain.CourseData;
using WorkoutData =
    ElneTia.Shared.Services.Domain.WorkoutData;
using ElneTia.Interfaces;
using ElneTia.Client.Api.Adapters.V1;

namespace ElneTia.Client.Api.Adapters
{
    public class WorkoutRecordBundleJsonPackageAdapter :
        BasicLookupAdapter<WorkoutRecordBundleJsonPackageAdapter, WorkoutRecordBundle, JsonPackageModel>
    {
        private readonly IMasterAdapter _adapter;


        public WorkoutRecordBundleJsonPackageAdapter(BasicLookup<JsonPackageModel, WorkoutRecordBundle> lookupLeft,
            BasicLookup<WorkoutRecordBundle, JsonPackageModel> lookupRight, IMasterAdapter adapter) : base(lookupLeft,
            lookupRight)
        {
            _adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
        }

        static WorkoutRecordBundleJsonPackageAdapter()
        {
            // Course points need the bundle's workout record FTP, so this direction uses the
            // converter form that also receives the bundle and model.
            Map(bundle => bundle.CourseData, model => model.WorkoutFilePoints)
                .ConvertLeftToRight((adapter, d, bundle, model) =>
                    adapter.ConvertCourseData(d, bundle.WorkoutRecord.Ftp))
                .ConvertRightToLeft(
                    (adapter, d) =>
                    {
                        return adapter.ConvertSimpleFilePointModels(d);
                    });


            Map(bundle => bundle.WorkoutData, model => model.DataList)
                .ConvertLeftToRight((adapter, d) => adapter.ConvertWorkoutData(d))
                .ConvertRightToLeft((adapter, d) => adapter.ConvertWorkoutPointModels(d));


            After(CopyWeightedData);
        }

        private SimpleFilePointModel[] ConvertCourseData(CourseData[] data, int ftp)
        {
            // Left-to-right conversions sort by time, using Seconds here and Ticks for workout
            // data; the reverse conversions keep the models in the order given.
            return data.OrderBy(w => w.Seconds)
                .Select(w => _adapter.Get<CourseDataBundle, SimpleFilePointModel>(
                    new CourseDataBundle {CourseData = w, Ftp = ftp})).ToArray();
        }

        private CourseData[] ConvertSimpleFilePointModels(
            System.Collections.Generic.IEnumerable<SimpleFilePointModel> models)
        {
            return models.Select(w => _adapter.Get<SimpleFilePointModel, CourseData>(w)).ToArray();
        }

        private WorkoutDataModel[] ConvertWorkoutData(ElneTia.Shared.Services.Domain.WorkoutData[] data)
        {
            return data.OrderBy(w => w.Ticks).Select(w => _adapter.Get<WorkoutData, WorkoutDataModel>(w)).ToArray();
        }

        private ElneTia.Shared.Services.Domain.WorkoutData[] ConvertWorkoutPointModels(
            System.Collections.Generic.IEnumerable<WorkoutDataModel> models)
        {
            return models.Select(w => _adapter.Get<WorkoutDataModel, WorkoutData>(w)).ToArray();
        }

        private static void CopyWeightedData(WorkoutRecordBundle bundle, JsonPackageModel model)
        {
            // The weighted list just takes whatever DataList holds, so no separate weighting is
            // computed.
            model.WeightedDataList = model.DataList;
        }
    }
}
