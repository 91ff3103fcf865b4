/*
 * Picks whose details survive a merge: one side only, or both sides with one preferred.
 */
namespace CYVIVEX.SmartModelling.Common.Merger
{
    public enum MergeMode
    {
        MAJOR_ONLY          = 0x0,
        MINOR_ONLY          = 0x01,
        MERGE_PREFERRING_MAJOR    = 0x02,
        MERGE_PREFERRING_MINOR   = 0x03 
    }
}
