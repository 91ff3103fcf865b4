/*
 * Merges instance smart models. CreateResultingModel builds an instance without properties that
 * carries the reference model's identity and metaclass. MergeDependencies then sets the merged
 * metaclass and the merged property list, calling back into the SmartModelMerger for both.
 */
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
#region Class: InstanceMerger

	public class InstanceMerger : SpecialTypeMerger<SMInstance>
	{
        #region implemented abstract members of SpecialTypeMerger
        protected override SMInstance CreateResultingModel (SMInstance referenceModel)
		{
			SMMetaClass referenceMetaClass = referenceModel.MetaClass;
			return CommonAccess.SmartModelFactory.CreateInstanceSmartModelWithoutProperties (
				referenceModel.UBIKID, referenceModel.Namespace, referenceModel.Name,
				referenceModel.Description, referenceMetaClass);
		}

		protected override void MergeDependencies (SMInstance resultingModel, SmartModelMerger merger, 
                                                   SMInstance majorModel, SMInstance minorModel,
                                                   MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
		{
            SMMetaClass majorMetaClass = null;
            SMCollection<SMProperty> majorProperties = null;
            if (majorModel != null) {
                majorProperties = majorModel.Properties;
                majorMetaClass = majorModel.MetaClass;
            }
            SMMetaClass minorMetaClass = null;
            SMCollection<SMProperty> minorProperties = null;
            if (minorModel != null) {
                minorProperties = minorModel.Properties;
                minorMetaClass = minorModel.MetaClass;
            }
            			
			// The metaclass is merged with both force flags set, so a metaclass present on only
			// one side is kept whatever the mode, and differing metaclasses are resolved by
			// DetailsMergeMode. When neither side has a metaclass, the one set at creation stays.
			if(majorMetaClass != null || minorMetaClass != null) {
				SMMetaClass metaClass = 
					merger.MergeModelIfSameIdentifier (majorMetaClass, minorMetaClass, mergeArgs, true, true);
				resultingModel.MetaClass = metaClass;
            }
            // Properties are always replaced, by an empty collection when neither side has any.
            // MergeLists takes forceAddMinor before forceAddMajor, the reverse of this method's
            // parameter order.
            SMCollection<SMProperty> properties = merger.MergeLists <SMProperty> (majorProperties, minorProperties, mergeArgs, forceAddMinor, forceAddMajor);
            resultingModel.Properties = properties;            
		}
        #endregion
		
	}
#endregion
}
