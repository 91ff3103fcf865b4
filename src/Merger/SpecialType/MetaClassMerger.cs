/*
 * Merges two meta-class models. The factory creates a meta class from the reference model's
 * identity with a null last argument. MergeDependencies merges the meta proxy and parent as single
 * objects, and merges classifications, meta-property links, instances, derivatives and relations
 * as lists. It then sets Code according to the details merge mode. The merged links are renumbered
 * and pointed at the new meta class. IsRelevant narrows the inherited check so classification
 * objects are excluded.
 */
namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    using System.Collections.Generic;

    using CYVIVEX.SmartModelling.Common.Models;
    using CYVIVEX.SmartModelling.Common.Models.Enum;
    using CYVIVEX.SmartModelling.Common.SmartModels.Models.Proxy;

    public class MetaClassMerger : SpecialTypeMerger<SMMetaClass>
    {
        protected override SMMetaClass CreateResultingModel(SMMetaClass referenceModel)
        {
            SMMetaClass resultingModel =
                CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(
                    referenceModel.UBIKID,
                    referenceModel.Namespace,
                    referenceModel.Name,
                    referenceModel.Description,
                    null);
            return resultingModel;
        }

        protected override void MergeDependencies(SMMetaClass resultingModel, SmartModelMerger merger, SMMetaClass majorModel, SMMetaClass minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
        {
            SMObject majorMetaProxy = null;
            SMObject minorMetaProxy = null;

            SMObject majorMetaClass = null;
            SMObject minorMetaClass = null;
            SMCollection<SMMetaClass> majorDerivatives = null;
            SMCollection<SMMetaClass> minorDerivatives = null;
            SMCollection<SMClassification> majorClassifications = null;
            SMCollection<SMClassification> minorClassifications = null;
            SMCollection<SMMetaClass2MetaProperty> majorLinks = null;
            SMCollection<SMMetaClass2MetaProperty> minorLinks = null;
            SMCollection<SMInstance> majorInstances = null;
            SMCollection<SMInstance> minorInstances = null;
            SMCollection<SMRelation> majorRelations = null;
            SMCollection<SMRelation> minorRelations = null;

            // Each source value is read only from a model that exists; a missing side leaves every
            // local null for the merge calls below.
            if (majorModel != null)
            {
                majorMetaClass = majorModel.Parent;
                majorLinks = majorModel.MetaProperties;
                majorClassifications = majorModel.Classifications;
                majorInstances = majorModel.Instances;
                majorDerivatives = majorModel.Derivates;
                majorMetaProxy = majorModel.MetaProxy;
                majorRelations = majorModel.Relations;
            }

            if (minorModel != null)
            {
                minorMetaClass = minorModel.Parent;
                minorLinks = minorModel.MetaProperties;
                minorClassifications = minorModel.Classifications;
                minorInstances = minorModel.Instances;
                minorDerivatives = minorModel.Derivates;
                minorMetaProxy = minorModel.MetaProxy;
                minorRelations = minorModel.Relations;
            }

            // Single references go through MergeModelIfSameIdentifier. The as casts turn a merged
            // object of another type into null.
            resultingModel.MetaProxy = merger.MergeModelIfSameIdentifier(majorMetaProxy, minorMetaProxy, mergeArgs, forceAddMinor, forceAddMajor)
                as SMMetaProxy;

            resultingModel.Parent = merger.MergeModelIfSameIdentifier(majorMetaClass, minorMetaClass, mergeArgs, forceAddMinor, forceAddMajor)
                as SMMetaClass;

            SMCollection<SMClassification> classifications = merger.MergeLists(majorClassifications, minorClassifications, mergeArgs, forceAddMinor, forceAddMajor);
            resultingModel.Classifications = classifications;

            SMCollection<SMMetaClass2MetaProperty> metaLinks = merger.MergeLists(majorLinks, minorLinks, mergeArgs, forceAddMinor, forceAddMajor);

            resultingModel.MetaProperties = metaLinks;

            // The links are sorted in a separate list, so the order of
            // resultingModel.MetaProperties itself is not changed. Only OrderID and MetaClass on
            // each link are rewritten.
            List<SMMetaClass2MetaProperty> m2mClones = new List<SMMetaClass2MetaProperty>(metaLinks);
            m2mClones.Sort(new SMMetaClass2MetaPropertyComparer());
            // OrderID becomes a dense sequence from 0 in the comparer's order. For example, three
            // merged links get 0, 1 and 2 whatever IDs they carried, so equal OrderIDs coming from
            // the two sides no longer collide.
            int currentID = 0;
            foreach (SMMetaClass2MetaProperty m2m in m2mClones)
            {
                m2m.OrderID = currentID;
                m2m.MetaClass = resultingModel;
                currentID++;
            }

            // Clearing only empties the local copy; the links remain in
            // resultingModel.MetaProperties.
            m2mClones.Clear();

            SMCollection<SMInstance> instances = merger.MergeLists(majorInstances, minorInstances, mergeArgs, forceAddMinor, forceAddMajor);

            resultingModel.Instances = instances;

            SMCollection<SMMetaClass> derivatives = merger.MergeLists(majorDerivatives, minorDerivatives, mergeArgs, forceAddMinor, forceAddMajor);

            resultingModel.Derivates = derivatives;

            SMCollection<SMRelation> relations = merger.MergeLists(majorRelations, minorRelations, mergeArgs, forceAddMinor, forceAddMajor);

            resultingModel.Relations = relations;

            // Code uses the same selection as other detail fields. A lone side wins, and
            // MAJOR_ONLY or MINOR_ONLY picks that side when both exist. The preferring modes fall
            // back to the other side only when the preferred Code is null. Any other mode with
            // both present leaves Code unassigned.
            if (majorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY || minorModel == null))
            {
                resultingModel.Code = majorModel.Code;
            }
            else if (minorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY || majorModel == null))
            {
                resultingModel.Code = minorModel.Code;
            }
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
            {
                resultingModel.Code = majorModel?.Code ?? minorModel?.Code;
            }
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
            {
                resultingModel.Code = minorModel?.Code ?? majorModel?.Code;
            }
        }

        /// <summary>
        /// Accepts what the base check accepts except SMClassification instances, the type
        /// ClassificationMerger is declared for.
        /// </summary>
        public override bool IsRelevant(ISMObject smartModel)
        {
            return base.IsRelevant(smartModel) && !(smartModel is SMClassification);
        }
    }
}
