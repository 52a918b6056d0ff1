// ReSharper disable InconsistentNaming

using System.Collections.Generic;
using System.Linq;
using ElneTia.Client.Domain;

namespace ElneTia.Client.WellKnown
{
    /// <summary>
    /// Two-way lookup between lowercase manufacturer keys and integer codes; Values is the source
    /// table and Names is its inverse.
    /// </summary>
    public static class ManufacturerValues
    {
        public static string GetName(int value)
        {
            // Returns null for any code not in the table, such as 41, 74 or 75, which the sequence
            // skips.
            return Names.ContainsKey(value) ? Names[value] : null;
        }

        public static int? GetValue(string name)
        {
            // Matches keys exactly with the default case-sensitive comparer, so a capitalized key
            // returns null, and a null name throws ArgumentNullException from ContainsKey. The
            // int? cast lets both branches share one type.
            return Values.ContainsKey(name) ? (int?)Values[name] : null;
        }

        /// <summary>
        /// Keys must be unique, or the initializer throws when the type is first used, surfacing as
        /// a TypeInitializationException. Each code must also appear only once, because Names
        /// inverts this table. The codes are not contiguous: after 91 the next are 255 and 5759.
        /// </summary>
        private static readonly IDictionary<string, int> Values = new Dictionary<string, int>()
        {
            {"garmin", 1},
            {"garmin_fr405_antfs", 2},
            {"zephyr", 3},
            {"dayton", 4},
            {"idt", 5},
            {"srm", 6},
            {"quarq", 7},
            {"ibike", 8},
            {"saris", 9},
            {"spark_hk", 10},
            {"tanita", 11},
            {"echowell", 12},
            {"dynastream_oem", 13},
            {"nautilus", 14},
            {"dynastream", 15},
            {"timex", 16},
            {"metrigear", 17},
            {"xelic", 18},
            {"beurer", 19},
            {"cardiosport", 20},
            {"a_and_d", 21},
            {"hmm", 22},
            {"suunto", 23},
            {"thita_elektronik", 24},
            {"gpulse", 25},
            {"clean_mobile", 26},
            {"pedal_brain", 27},
            {"peaksware", 28},
            {"saxonar", 29},
            {"lemond_fitness", 30},
            {"dexcom", 31},
            {"wahoo_fitness", 32},
            {"octane_fitness", 33},
            {"archinoetics", 34},
            {"the_hurt_box", 35},
            {"citizen_systems", 36},
            {"magellan", 37},
            {"osynce", 38},
            {"holux", 39},
            {"concept2", 40},
            {"one_giant_leap", 42},
            {"ace_sensor", 43},
            {"brim_brothers", 44},
            {"xplova", 45},
            {"perception_digital", 46},
            {"bf1systems", 47},
            {"pioneer", 48},
            {"spantec", 49},
            {"metalogics", 50},
            {"4iiiis", 51},
            {"seiko_epson", 52},
            {"seiko_epson_oem", 53},
            {"ifor_powell", 54},
            {"maxwell_guider", 55},
            {"star_trac", 56},
            {"breakaway", 57},
            {"alatech_technology_ltd", 58},
            {"mio_technology_europe", 59},
            {"rotor", 60},
            {"geonaute", 61},
            {"id_bike", 62},
            {"specialized", 63},
            {"wtek", 64},
            {"physical_enterprises", 65},
            {"north_pole_engineering", 66},
            {"bkool", 67},
            {"cateye", 68},
            {"stages_cycling", 69},
            {"sigmasport", 70},
            {"tomtom", 71},
            {"peripedal", 72},
            {"wattbike", 73},
            {"moxy", 76},
            {"ciclosport", 77},
            {"powerbahn", 78},
            {"acorn_projects_aps", 79},
            {"lifebeam", 80},
            {"bontrager", 81},
            {"wellgo", 82},
            {"scosche", 83},
            {"magura", 84},
            {"woodway", 85},
            {"elite", 86},
            {"nielsen_kellerman", 87},
            {"dk_city", 88},
            {"tacx", 89},
            {"direction_technology", 90},
            {"magtonic", 91},
            {"development", 255},
            {"actigraphcorp", 5759},
        };

        /// <summary>
        /// Must stay declared after Values: static field initializers run in textual order, so if
        /// it came first, ToDictionary would run on a null Values and fail at type initialization.
        /// Two keys sharing a code would also make ToDictionary throw.
        /// </summary>
        private static readonly IDictionary<int, string> Names = Values.ToDictionary(x => x.Value, x => x.Key);
    }
}
