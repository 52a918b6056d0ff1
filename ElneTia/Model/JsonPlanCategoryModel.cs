#nullable enable
namespace ElneTia.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    using ElneTia.Interfaces.Enum;

    /// <summary>
    /// The json model returned for a plan category
    /// </summary>
    [DataContract]
    public class JsonPlanCategoryModel
    {
        /// <summary>
        /// Gets or sets the Id of this category.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of this category.
        /// </summary>
        [DataMember]
        public string? Name { get; set; }

        /// <summary>
        /// A child category.
        /// </summary>
        [DataMember]
        public JsonPlanCategoryModel? Child { get; set; }
        
        /// <summary>
        /// Gets the display model that corresponds to this category
        /// </summary>
        public PlanCategoryDisplayModel DisplayModel => this.ToDisplayModel();
        
        /// <summary>
        /// Enumerates this object and then the entire chain of children so you can do stuff for the entire tree.
        /// </summary>
        /// <returns>An enumerable list of all children objects.</returns>
        public IEnumerable<JsonPlanCategoryModel> Walk()
        {
            // The walk always begins with this node, so even a category without a child yields
            // exactly one item. Nothing guards against cycles, so a Child chain that points back
            // to an earlier node would loop without end.
            var current = this;

            // A do-while is used so the root is yielded before the null test. The loop stops as
            // soon as Child is null. Being an iterator, it runs lazily, so the chain is read as it
            // is enumerated rather than captured when Walk is called.
            do
            {
                yield return current;

                current = current.Child;
            }
            while (current != null);
        }
    }

    /// <summary>
    /// Helper extension methods for JsonPlanCategoryModel
    /// </summary>
    public static class JsonPlanCategoryModelExtensions
    {
        /// <summary>
        /// Each entry is keyed by its specialty value, or by its phase value when the specialty is
        /// None. This puts both enums into one int key space, so a phase and a specialty that share
        /// a number make ToDictionary throw when the type is first used. Lookups below fall back to
        /// key -1, which has to come from one of these entries; otherwise the fallback throws
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<int, PlanCategoryDisplayModel> Models = new[]
        {
            new PlanCategoryDisplayModel(PlanCategoryPhase.Specialty, PlanCategorySpecialty.RoadRacer),
            new PlanCategoryDisplayModel(PlanCategoryPhase.Specialty, PlanCategorySpecialty.Enthusiast),
            new PlanCategoryDisplayModel(PlanCategoryPhase.Specialty, PlanCategorySpecialty.Triathlete),
            new PlanCategoryDisplayModel(PlanCategoryPhase.Specialty, PlanCategorySpecialty.OffRoad),
            new PlanCategoryDisplayModel(PlanCategoryPhase.Base),
            new PlanCategoryDisplayModel(PlanCategoryPhase.Build),
            new PlanCategoryDisplayModel(PlanCategoryPhase.Archive),
            new PlanCategoryDisplayModel(PlanCategoryPhase.Unknown),
        }.ToDictionary(m => m.Specialty == PlanCategorySpecialty.None ? (int)m.Phase : (int)m.Specialty);

        /// <summary>
        /// Extension method to get a display model from a JSON plan category id
        /// </summary>
        /// <param name="categoryId">The category Id that you want a display model for</param>
        /// <returns>The display model</returns>
        public static PlanCategoryDisplayModel ToDisplayModel(this int categoryId)
        {
            if (Models.ContainsKey(categoryId))
            {
                return Models[categoryId];
            }
            else
            {
                // An unknown id gets the fallback entry rather than an exception, so a category id
                // the client does not recognise still shows a label.
                return Models[-1];
            }
        }

        /// <summary>
        /// Converts a full plan category model to a display model
        /// </summary>
        /// <param name="model">The category model</param>
        /// <returns>the display model</returns>
        public static PlanCategoryDisplayModel ToDisplayModel(this JsonPlanCategoryModel model)
        {
            // The rider type is stored as a sub-category, so we prefer to look for that first before we default to the top level category.
            if (model.Child != null && Models.ContainsKey(model.Child.Id))
            {
                return Models[model.Child.Id];
            }

            // When there is no child, or the child id is not in the table, the top-level id is
            // tried next.
            if (Models.ContainsKey(model.Id))
            {
                return Models[model.Id];
            }

            // Neither id matched, so the fallback entry is used. A null model throws before this
            // point, because Child is read first.
            return Models[-1];
        }
    }
}
#nullable restore
