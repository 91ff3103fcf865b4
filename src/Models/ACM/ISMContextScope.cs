/*
 * A scoped object tied to a context that can be set and to a target meta class.
 */
namespace CYVIVEX.SmartModelling.Common.Models.ACM
{
    public interface ISMContextScope : IScopedObject
    {
        SMContext Context { get; set; }
        SMMetaClass TargetMetaClass { get; }
    }
}
