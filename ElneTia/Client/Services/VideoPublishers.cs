using System.Collections.Generic;
using System.Linq;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// The publishers of video workouts, by id. Their names and logos came with the shipped app and
    /// are not in the tree, so the list is empty and a workout's publisher is none.
    /// </summary>
    public class VideoPublishers : IVideoPublishers
    {
        private readonly VideoPublisher[] _all = new VideoPublisher[0];

        public IEnumerable<VideoPublisher> All => _all;

        /// <summary>
        /// The same instance as in All (video groups compare publishers by reference); null for an
        /// id that names none.
        /// </summary>
        public VideoPublisher Get(int id) => _all.FirstOrDefault(x => x.Id == id);
    }
}
