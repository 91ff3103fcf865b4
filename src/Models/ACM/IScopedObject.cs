namespace CYVIVEX.SmartModelling.Common.Models.ACM
{
    /// <summary>
    /// A smart model that wraps another one within an ACM scope (see SMScopedObject).
    /// </summary>
    public interface IScopedObject : ISMObject
    {
    }
}
