/*
 * Maps RelationData link instances to SMRelationInstance models. Both Find and Create first
 * resolve the relationship through its left and right target meta classes. Find then looks up the
 * link by its own UBIKID and the two instance IDs. Create returns null when the relationship is
 * missing, and nothing is written after creation.
 */
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class RelationInstanceSmartModelProvider : IndividualSmartModelProvider<SMRelationInstance, RelationData>
    {
        protected override RelationData Find(CYVIVEXEnvironment environment, SMRelationInstance sm)
        {
            // Every path here dereferences Relation, both of its target classes, LeftInstance and
            // RightInstance, so each must be set on the model.
            MetaClass lMC = FindMetaClass(environment, sm.Relation.LeftTargetMetaClass.UBIKID, sm.Relation.LeftTargetMetaClass.Name, sm.Relation.LeftTargetMetaClass.IsSystemObject);
            MetaClass rMC = FindMetaClass(environment, sm.Relation.RightTargetMetaClass.UBIKID, sm.Relation.RightTargetMetaClass.Name, sm.Relation.RightTargetMetaClass.IsSystemObject);
            Relationship rel = FindRelation(environment, sm.Relation.UBIKID, sm.Relation.Name, lMC, rMC);
            return FindRelationData(environment, rel, sm.UBIKID, sm.LeftInstance.UBIKID, sm.RightInstance.UBIKID);
        }

        protected override SMRelationInstance Load(CYVIVEXEnvironment environment, SMRelationInstance descriptor, RelationData instance)
        {
            // The model is loaded without its relation or its left and right instance models.
            return CommonAccess.SmartModelFactory.CreateRelationInstanceSmartModel(instance, null, null, null);
        }

        protected override RelationData Create(CYVIVEXEnvironment environment, SMRelationInstance sm)
        {
            MetaClass lMC = FindMetaClass(environment, sm.Relation.LeftTargetMetaClass.UBIKID, sm.Relation.LeftTargetMetaClass.Name, sm.Relation.LeftTargetMetaClass.IsSystemObject);
            MetaClass rMC = FindMetaClass(environment, sm.Relation.RightTargetMetaClass.UBIKID, sm.Relation.RightTargetMetaClass.Name, sm.Relation.RightTargetMetaClass.IsSystemObject);
            Relationship rel = FindRelation(environment, sm.Relation.UBIKID, sm.Relation.Name, lMC, rMC);

            if (rel == null)
            {
                // Without a relationship, no link data is created.
                return null;
            }

            // Unlike Find, creation passes only the instance IDs, not the link's own UBIKID.
            return CreateRelationData(environment, rel, sm.LeftInstance.UBIKID, sm.RightInstance.UBIKID);
        }

        /// <summary>
        /// Nothing is written after creation; the endpoints are set only in Create.
        /// </summary>
        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMRelationInstance smartModel, RelationData instance)
        {
        }
    }
}
