/*
 * Merges two classification models into a new one. The factory creates the classification from the
 * reference model's identifier, namespace, name and description, with a null last argument.
 * MergeDependencies then sets the parent meta class and the meta-property links from both sides. A
 * null major or minor model passes its parent and links on as null.
 */
namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    using CYVIVEX.SmartModelling.Common.Models;
    using CYVIVEX.SmartModelling.Common.Models.MetaProperties;

    public class ClassificationMerger : SpecialTypeMerger<SMClassification>
    {
        protected override SMClassification CreateResultingModel(SMClassification referenceModel)
        {
            // The final null argument leaves the parent for MergeDependencies to assign.
            SMClassification resultingModel = CommonAccess.SmartModelFactory.CreateClassificationSmartModel(referenceModel.UBIKID, referenceModel.Namespace, referenceModel.Name, referenceModel.Description, null);
            return resultingModel;
        }

        protected override void MergeDependencies(SMClassification resultingModel, SmartModelMerger merger, SMClassification majorModel, SMClassification minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
        {
            SMCollection<SMMetaClass2MetaProperty> majorLinks = null;
            SMCollection<SMMetaClass2MetaProperty> minorLinks = null;

            SMObject majorMetaClass = null;
            SMObject minorMetaClass = null;

            if (majorModel != null)
            {
                majorMetaClass = majorModel.Parent;
                majorLinks = majorModel.MetaProperties;
            }

            if (minorModel != null)
            {
                minorMetaClass = minorModel.Parent;
                minorLinks = minorModel.MetaProperties;
            }

            // The parent is merged as a single object through MergeModelIfSameIdentifier. The as
            // cast turns any result that is not an SMMetaClass into null.
            resultingModel.Parent = merger.MergeModelIfSameIdentifier(majorMetaClass, minorMetaClass, mergeArgs, forceAddMinor, forceAddMajor)
                as SMMetaClass;

            // Unlike MetaClassMerger, the merged links are assigned as returned, without
            // renumbering OrderID or pointing them at the new model.
            SMCollection<SMMetaClass2MetaProperty> metaLinks = merger.MergeLists(majorLinks, minorLinks, mergeArgs, forceAddMinor, forceAddMajor);
            resultingModel.MetaProperties = metaLinks;
        }
    }
}
