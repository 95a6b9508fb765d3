namespace Magnet.Analytics.Activities
{
    /// <summary>
    /// Something the user did; reported as an event named after the action.
    /// </summary>
    public interface IActivity
    {
        string Action { get; }
        string Category { get; }
        string Label { get; }
    }

    public class Activity : IActivity
    {
        public Activity(string action, string category, string label)
        {
            Action = action;
            Category = category;
            Label = label;
        }

        public string Action { get; }
        public string Category { get; }
        public string Label { get; }
    }
}
