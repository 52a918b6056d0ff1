/*
 * Gathers every client-side API wrapper behind one object, all sharing the single IHttpClient
 * given to the constructor. Endpoints that only fetch by id or list ids are built once in the
 * constructor as GetEndpoint instances with their relative paths. The other services are fetched
 * from the accessor each time their property is read. Credentials and HTTP error handlers are set
 * on the shared client, so they apply to every endpoint at once.
 */
using ElneTia.Interfaces.Attributes;
using System;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Model;
using ElneTia.Model.V1;
using ElneTia.Model.V2;
using ElneTia.Model.V3;

namespace ElneTia.Client.Api
{
    // ReSharper disable once ClassNeverInstantiated.Global
    // ReSharper disable once UnusedAutoPropertyAccessor.Global
    [Preserve(AllMembers = true)] // without this, iOS 'DataContractSerializer' just fails silently in release builds
    public class ApiClientContext
    {
        /// <summary>
        /// Supplies the services exposed through expression-bodied properties; which instance it
        /// returns on each read is decided by the IAccessor implementation.
        /// </summary>
        private readonly IAccessor _accessor;
        /// <summary>
        /// Passed to every endpoint built here, so a credential change through SetCredentials or
        /// ClearCredentials reaches them all.
        /// </summary>
        private readonly IHttpClient _client;

        public ApiClientContext(IAccessor accessor, IHttpClient client)
        {
            _accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
            _client = client ?? throw new ArgumentNullException(nameof(client));

            // Paths are relative and are requested through the shared client. Each GetEndpoint
            // sends ids as a comma-separated "ids" query value unless KeyParamName is changed.
            Annotations = new GetEndpoint<Guid, AnnotationModel>(_client, "v1/annotations");
            AntManufacturers = new GetEndpoint<int, AntManufacturerModel>(_client, "v1/antmanufacturer");
            CalendarRecurrences = new GetEndpoint<Guid, CalendarRecurrenceModel>(_client, "v1/calendarrecurrences");
            CurrentPlan = new CurrentPlanEndpoint(_client);
            DeviceDetails = new GetEndpoint<int, DeviceDetailModel>(_client, "v1/devicedetails");
            DynamicContents = new GetEndpoint<int, DynamicContentModel>(_client, "v1/dynamiccontent");
            PlannedActivities = new PlannedActivities(_client);
            // Every batch request for plan categories gets "&stripHtml=true" appended, e.g.
            // "v1/plancategories?ids=4,7&stripHtml=true".
            PlanCategories = new GetEndpoint<int, PlanCategoryModel>(_client, "v1/plancategories") { AdditionalParams = "stripHtml=true" };
            // Plans and trainers use their own query key, so a batch for ids 3 and 5 becomes
            // "v1/plans?planIds=3,5".
            Plans = new GetEndpoint<int, PlanModel>(_client, "v1/plans") { KeyParamName = "planIds" };
            Trainers = new GetEndpoint<int, TrainerModel>(_client, "v1/trainers") { KeyParamName = "trainerIds" };
            // Workouts are the only endpoint built here on a v2 path.
            Workouts = new GetEndpoint<int, WorkoutModel>(_client, "v2/workouts");
            WorkoutTags = new GetEndpoint<int, WorkoutTagModel>(_client, "v1/workouttags");
        }

        public GetEndpoint<Guid, AnnotationModel> Annotations { get; }
        public GetEndpoint<int, AntManufacturerModel> AntManufacturers { get; }

        /// <summary>
        /// Resolved through the accessor rather than built in the constructor, so this class never
        /// constructs it or supplies its dependencies.
        /// </summary>
        public ApplicationLogs ApplicationLogs =>
            _accessor.Get<ApplicationLogs>();

        public GetEndpoint<Guid, CalendarRecurrenceModel> CalendarRecurrences { get; }
        public CurrentPlanEndpoint CurrentPlan { get; }

        public DeviceData DeviceData =>
            _accessor.Get<DeviceData>();

        public GetEndpoint<int, DeviceDetailModel> DeviceDetails { get; }

        public DevOps DevOps =>
            _accessor.Get<DevOps>();

        public GetEndpoint<int, DynamicContentModel> DynamicContents { get; }

        public Members Members =>
            _accessor.Get<Members>();

        public Notes Notes =>
            _accessor.Get<Notes>();

        public GetEndpoint<int, PlanModel> Plans { get; }
        public PlannedActivities PlannedActivities { get; }

        public PlannedActivityGroups PlannedActivityGroups =>
            _accessor.Get<PlannedActivityGroups>();

        public GetEndpoint<int, PlanCategoryModel> PlanCategories { get; }

        public Subscription Subscription =>
            _accessor.Get<Subscription>();

        public Teams Teams =>
            _accessor.Get<Teams>();

        public GetEndpoint<int, TrainerModel> Trainers { get; }

        public WorkoutFavorites WorkoutFavorites =>
            _accessor.Get<WorkoutFavorites>();

        public WorkoutRecords WorkoutRecords =>
            _accessor.Get<WorkoutRecords>();

        public GetEndpoint<int, WorkoutModel> Workouts { get; }
        public GetEndpoint<int, WorkoutTagModel> WorkoutTags { get; }

        public void ClearCredentials() =>
            _client.ClearCredentials();

        /// <summary>
        /// Null is rejected here before the client sees it; the handler then covers requests from
        /// every endpoint sharing the client.
        /// </summary>
        public void Register(IHttpExceptionHandler handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            _client.Register(handler);
        }

        public void SetCredentials(string username, string password) =>
            _client.SetCredentials(username, password);

        /// <summary>
        /// Mirrors Register: null is rejected before the call reaches the shared client.
        /// </summary>
        public void Unregister(IHttpExceptionHandler handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            _client.Unregister(handler);
        }
    }
}
