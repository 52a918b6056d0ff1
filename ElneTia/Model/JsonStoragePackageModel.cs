namespace ElneTia.Model
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    /// <summary>
    /// Storage json model
    /// </summary>
    public class JsonStoragePackageModel
    {
        #region Serialization
        
        /// <summary>
        /// Deserializes the json content into the Storage Model, using the cutup serializer settings.
        /// </summary>
        /// <param name="contents">The JSON contents to deserialize</param>
        /// <returns>A storage model</returns>
        public static JsonStoragePackageModel DeserializeStorageJson(string contents)
        {
            // The text "Infinity" is replaced with 0.0 before parsing, so infinite values are read
            // as zero. The replacement is done on the raw text, so it also changes any string
            // value that contains that word. Under the error handler every parse error is marked
            // as handled, so bad members are skipped instead of throwing. A null contents string
            // throws on Replace. If the parse yields null, model is null and the next line throws.
            var model = JsonConvert.DeserializeObject<JsonStoragePackageModel>(contents.Replace("Infinity", "0.0"), _serializerSettings);
            if (model.WorkoutDataPoints != null && model.WorkoutDataPoints.Count > 0 && model.WorkoutDataPoints[0].Tick != 0)
            {
                // The list is made to start at tick 0 by adding an empty point in front when the
                // first tick is later. That added point has no distance, so it counts as missing
                // in the left-trim check.
                model.WorkoutDataPoints.Insert(0, new WorkoutPointModel { Tick = 0 });
            }
            return model;
        }

        /// <summary>
        /// Serializer settings - ignore errors
        /// </summary>
        private static readonly JsonSerializerSettings _serializerSettings = new JsonSerializerSettings
        {
            // ignore errors
            Error = (sender, args) =>
            {
                // "error context" is a fancy name for error data
                args.ErrorContext.Handled = true;
            }
        };

        #endregion

        /// <summary>
        /// Workout data points
        /// </summary>
        public IList<WorkoutPointModel> WorkoutDataPoints { get; set; }

        /// <summary>
        /// Workout file points
        /// </summary>
        public IList<SimpleFilePointModel> WorkoutFilePoints { get; set; }
    }
}
