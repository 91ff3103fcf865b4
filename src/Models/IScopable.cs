namespace CYVIVEX.SmartModelling.Common.Models
{
    /// <summary>
    /// Marks the models that the ACM can scope (meta classes, meta properties, instances, properties, queries,
    /// query items and contexts).
    /// </summary>
    public interface IScopable
    {
    }
}
