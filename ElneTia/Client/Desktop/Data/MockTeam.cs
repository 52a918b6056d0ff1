/*
 * Holds fixed sample team data: the constructor fills every property with placeholder text and
 * numbers, and all setters are public so callers can replace any of them.
 */
namespace ElneTia.Client.Desktop.Data {
    public class MockTeam {
        public MockTeam() {
            Description = "Quis dignissim camur nisl. Quidne magna nobis autem wisi laoreet verto. Oppeto vereor defui plaga nostrud dolor iustum inhibeo. Melior esse consequat autem voco sit. Capio ex meus facilisi...";
            IsPrivate = true;
            Name = "ABC 1234 !?.**&%D#";
            WorkoutCount = 234001;
        }

        public string Description { get; set; }
        public bool IsPrivate { get; set; }
        public string Name { get; set; }
        public long WorkoutCount { get; set; }
    }
}
