namespace ElneTia.Model
{
    using ElneTia.Interfaces.Enum;

    /// <summary>
    /// Display model for a category
    /// </summary>
    public class PlanCategoryDisplayModel
    {
        #nullable enable
        /// <summary>
        /// Top level constructor to construct a category model
        /// </summary>
        /// <param name="phase">Phase of this plan category</param>
        /// <param name="specialty">Specialty of this plan category</param>
        public PlanCategoryDisplayModel(PlanCategoryPhase phase, PlanCategorySpecialty specialty = PlanCategorySpecialty.None)
        {
            // The display names are worked out once here and stored in read-only properties, so a
            // model never changes after it is built. That is what lets the static table in the
            // extensions share single instances.
            this.Phase = phase;
            this.Specialty = specialty;
            this.PhaseDisplayName = GetPhaseDisplayName(phase);
            this.RiderTypeDisplayName = GetRiderTypeDisplayName(specialty);
        }
        
        /// <summary>
        /// Returns null for None and for any value not listed, so RiderTypeDisplayName is null on
        /// every phase other than Specialty when it is built through the table.
        /// </summary>
        private static string? GetRiderTypeDisplayName(PlanCategorySpecialty specialty)
        {
            return specialty switch
            {
                PlanCategorySpecialty.RoadRacer => "Road Racer",
                PlanCategorySpecialty.Enthusiast => "Enthusiast",
                PlanCategorySpecialty.Triathlete => "Triathlete",
                PlanCategorySpecialty.OffRoad => "Off Road",
                _ => null,
            };
        }

        /// <summary>
        /// Phases that are not listed, including Unknown, show as "Unknown". PhaseDisplayName is
        /// therefore never null, and PhaseDisplayNameUpper can call ToUpperInvariant safely.
        /// </summary>
        private static string GetPhaseDisplayName(PlanCategoryPhase phase) => phase switch
        {
            PlanCategoryPhase.Archive => "Archive",
            PlanCategoryPhase.Base => "Base",
            PlanCategoryPhase.Build => "Build",
            PlanCategoryPhase.Specialty => "Specialty",
            _ => "Unknown"
        };

        /// <summary>
        /// Gets whether this model represents an Archive plan category.
        /// </summary>
        public bool IsArchive => this.Phase == PlanCategoryPhase.Archive;
        
        /// <summary>
        /// Gets whether this model represents a Base plan category.
        /// </summary>
        public bool IsBase => this.Phase == PlanCategoryPhase.Base;

        /// <summary>
        /// Gets whether this model represents a Build plan category.
        /// </summary>
        public bool IsBuild => this.Phase == PlanCategoryPhase.Build;

        /// <summary>
        /// Gets whether this model represents a Specialty plan category.
        /// </summary>
        public bool IsSpecialty => this.Phase == PlanCategoryPhase.Specialty;

        /// <summary>
        /// Gets the main phase of the plan category.
        /// </summary>
        public PlanCategoryPhase Phase { get; }

        /// <summary>
        /// Gets the phase numeral, if applicable.
        /// </summary>
        /// <remarks>The display system should strip this out on non-emphasis text.</remarks>
        public string? PhaseNumeral => this.IsBase ? "01" : (this.IsBuild ? "02" : (this.IsSpecialty ? "03" : null));

        /// <summary>
        /// Gets the rider type - will be None for phases other than Speciality
        /// </summary>
        public PlanCategorySpecialty Specialty { get; }

        /// <summary>
        /// Gets the Phase display name.
        /// </summary>
        public string PhaseDisplayName { get; }
        
        /// <summary>
        /// Gets the Phase display name in upper case. AKA Small Caps
        /// </summary>
        public string PhaseDisplayNameUpper => this.PhaseDisplayName.ToUpperInvariant();

        /// <summary>
        /// Gets the Rider Type display name, or returns null if Specialty.None
        /// </summary>
        public string? RiderTypeDisplayName { get; }

        /// <summary>
        /// Gets the Rider Type display name, or returns null if Specialty.None EXCEPT in Upper caps
        /// </summary>
        public string? RiderTypeDisplayNameUpper => this.RiderTypeDisplayName?.ToUpperInvariant();
    }
}
