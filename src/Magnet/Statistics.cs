using System.Collections.Generic;

namespace Magnet.Analytics.Statistics
{
    /// <summary>
    /// Named values reported along with an activity or an exception.
    /// </summary>
    public interface IStatistics : IReadOnlyDictionary<string, object>
    {
    }

    public class Statistics : Dictionary<string, object>, IStatistics
    {
    }
}
