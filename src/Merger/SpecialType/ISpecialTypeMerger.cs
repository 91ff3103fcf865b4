/*
 * A merger for special types: IsRelevant picks the models it handles, and MergeDetails merges a
 * major and minor pair.
 */
namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    public interface ISpecialTypeMerger
    {
        bool IsRelevant(ISMObject smartModel);

        T MergeDetails<T>(SmartModelMerger merger, T majorModel, T minorModel, MergeArguments mergeArgs) where T : ISMObject;
    }
}
