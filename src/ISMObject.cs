/*
 * Defines the identity shared by all smart models and how fully each is specified, from descriptor
 * only up to extended details.
 */
using System;

namespace CYVIVEX.SmartModelling.Common
{
    public enum GradeOfSpecification
    {
        DESCRIPTOR_SPECIFIED,
        DIRECT_DEPENDENCIES_SPECIFIED,
        EXTENDED_DETAILS_SPECIFIED,
    }

    public interface ISMObject
    {
        string Name { get; }
        string Description { get; }
        string Namespace { get; set; }
        Guid UBIKID { get; }
        Guid? PreviousUBIKID { get; }

        bool SoftEquals(ISMObject other);

        Guid ModelId { get; }
        GradeOfSpecification GradeOfSpecification { get; }
    }
}
