/*
 * Exposes the full set of video publishers and a lookup by integer id.
 */
using System.Collections.Generic;

namespace ElneTia.Client.Interfaces
{
    public interface IVideoPublishers
    {
        IEnumerable<VideoPublisher> All { get; }

        VideoPublisher Get(int id);
    }
}
