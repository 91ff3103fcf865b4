/*
 * Merges a property value record from a major and a minor version. CreateResultingModel copies the
 * reference model's identity, instance and meta property. MergeDependencies merges the meta
 * property and instance again, then decides how to merge the value itself. When the merged meta
 * property's data type marks the value as proxied, the value and each index value are merged as
 * model objects through the SmartModelMerger. If that throws, or the type is not proxied, the raw
 * value and index list are taken from one side by the details merge mode. The flag
 * useMetaProxyMergeFlat carries that decision from the first stage to the second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.Enum;
using CYVIVEX.SmartModelling.Common.SmartModels.Models.Proxy;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
	//---------------------------------------------------------------------
	public class PropertyMerger : SpecialTypeMerger<SMProperty>
	{
		protected override SMProperty CreateResultingModel(SMProperty referenceModel)
		{
			// Instance and MetaProperty are set from the reference model here. MergeDependencies
			// replaces them only when at least one side has a non-null value, so otherwise these
			// stay.
			SMProperty property = CommonAccess.SmartModelFactory
                .CreatePropertySmartModel(
                    referenceModel.UBIKID,
                    referenceModel.Namespace,
                    referenceModel.Name,
                    referenceModel.Description);

            property.Instance = referenceModel.Instance;
            property.MetaProperty = referenceModel.MetaProperty;

            return property;
        }

        protected override void MergeDependencies(
            SMProperty resultingModel, 
            SmartModelMerger merger,
            SMProperty majorModel, 
            SMProperty minorModel, 
            MergeArguments mergeArgs,
            bool forceAddMajor, 
            bool forceAddMinor)
        {
            SMMetaProperty metaPropertyMajor = null;
            SMMetaProperty metaPropertyMinor = null;

            SMInstance instanceMajor = null;
            SMInstance instanceMinor = null;

            List<Object> indexValuesMinor = null;
            List<Object> indexValuesMajor = null;

            object propertyValueMerged = null;

            List<Object> indexValuesMerged = null;

            // The flag starts true, so flat merging is the default. Only the proxied-type path
            // clears it, and any exception there sets it back to true.
            bool useMetaProxyMergeFlat = true;

            if (majorModel != null)
            {
                metaPropertyMajor = majorModel.MetaProperty;
                instanceMajor = majorModel.Instance;
                // The index values are copied into a new list with the same elements, so the
                // result never shares the source model's list object.
                if(majorModel.IndexValues != null)
                    indexValuesMajor = new List<Object>(majorModel.IndexValues);
            }

            if (minorModel != null)
            {
                metaPropertyMinor = minorModel.MetaProperty;
                instanceMinor = minorModel.Instance;
                
                if(minorModel.IndexValues != null)
                    indexValuesMinor = new List<Object>(minorModel.IndexValues);
            }

            if (metaPropertyMajor != null || metaPropertyMinor != null)
            {
                // The meta property and the instance are merged with both force flags true,
                // independent of the flags the caller passed.
                SMMetaProperty mergedMetaProperty = merger
                    .MergeModelIfSameIdentifier(
                        metaPropertyMajor, 
                        metaPropertyMinor, 
                        mergeArgs,
                        true,
                        true);

                resultingModel.MetaProperty = mergedMetaProperty;
            }
            
            if(instanceMajor != null || instanceMinor != null)
            {
                SMInstance mergedInstance = merger
                    .MergeModelIfSameIdentifier(
                        instanceMajor,
                        instanceMinor,
                        mergeArgs,
                        true,
                        true);

                resultingModel.Instance = mergedInstance;
            }

            //Merge proxy values.
            if(resultingModel?.MetaProperty?.DataType?.CYVIVEXValue == PropertyTypes.ProxiedType)
            {
                // The type check reads the meta property merged just above, not either side's meta
                // property.
                useMetaProxyMergeFlat = false;

                try
                {
                    // The casts throw InvalidCastException when a value is not an SMObject, though
                    // null casts fine. The catch then falls back to flat merging.
                    SMObject mergedPropertyValue = merger
                        .MergeModelIfSameIdentifier(
                            (SMObject)majorModel?.PropertyValue,
                            (SMObject)minorModel?.PropertyValue,
                            mergeArgs,
                            forceAddMinor,
                            forceAddMajor);
                    propertyValueMerged = mergedPropertyValue;
                }
                catch (Exception)
                {
                    useMetaProxyMergeFlat = true;
                }

                // This block runs even if the value merge failed. Its outcome then no longer
                // matters: the flag stays true and the flat branch overwrites both the value and
                // the index values.
                try
                {
                    List<object> mergedIndexValues = new List<object>();
                    List<SMObject> majorIndexValueObjects;
                     
                    if(majorModel?.IndexValues != null)
                    {
                        // Cast<SMObject> is deferred, but the list constructor enumerates it at
                        // once. A non-SMObject index value therefore throws inside this try.
                        majorIndexValueObjects = new List<SMObject>(
                            majorModel.IndexValues.Cast<SMObject>());
                    }
                    else
                    {
                        majorIndexValueObjects = new List<SMObject>();
                    }

                    List<SMObject> minorIndexValueObjects;
                    if(minorModel?.IndexValues != null)
                    {
                        minorIndexValueObjects = new List<SMObject>(
                            minorModel.IndexValues.Cast<SMObject>());
                    }
                    else
                    {
                        minorIndexValueObjects = new List<SMObject>();
                    }

                    // The loop walks to the end of the longer list. Example: major has 3 index
                    // objects and minor has 1, so i runs 0 to 2. Positions 1 and 2 pair a major
                    // object with null, and the merged list ends with 3 entries.
                    for(int i = 0; 
                        majorIndexValueObjects.Count > i || minorIndexValueObjects.Count > i; 
                        i++)
                    {
                        SMObject majorIndexObj = majorIndexValueObjects.Count > i ? majorIndexValueObjects[i] : null;
                        SMObject minorIndexObj = minorIndexValueObjects.Count > i ? minorIndexValueObjects[i] : null;

                        SMObject indexObj = null;

                        // When both entries at a position are null, the merger is not called and
                        // null is added, which keeps positions aligned with the sources.
                        if(minorIndexObj != null || majorIndexObj != null)
                        {
                            indexObj = merger.MergeModelIfSameIdentifier(
                                majorIndexObj,
                                minorIndexObj,
                                mergeArgs,
                                forceAddMinor,
                                forceAddMajor);
                        }

                        mergedIndexValues.Add(indexObj);
                    }

                    indexValuesMerged = mergedIndexValues;
                }
                catch (Exception)
                {
                    useMetaProxyMergeFlat = true;
                }
            }

            //Merge flat. (even if proxy merge fails)
            if(useMetaProxyMergeFlat)
            {
                // Side selection follows the same rules as the detail fields in the other mergers,
                // with the value and the index list moving together from one side.
                if(majorModel != null &&
                    (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY ||
                    minorModel == null))
                {
                    resultingModel.PropertyValue = majorModel.PropertyValue;
                    resultingModel.IndexValues = indexValuesMajor;
                }
                else if(minorModel != null &&
                    (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY ||
                    majorModel == null))
                {
                    resultingModel.PropertyValue = minorModel.PropertyValue;
                    resultingModel.IndexValues = indexValuesMinor;
                }
                else if(mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
                {
                    resultingModel.PropertyValue = majorModel?.PropertyValue ?? minorModel?.PropertyValue;
                    // An empty major index list is not null, so it wins over the minor list here.
                    // Only a missing list falls back to the other side.
                    resultingModel.IndexValues = indexValuesMajor ?? indexValuesMinor;
                }
                else if(mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
                {
                    resultingModel.PropertyValue = minorModel?.PropertyValue ?? majorModel?.PropertyValue;
                    resultingModel.IndexValues = indexValuesMinor ?? indexValuesMajor;
                }
            }
            //Merge proxy succeeded; assign values.
            else
            {
                // Both merged results are used only when neither try block threw.
                resultingModel.PropertyValue = propertyValueMerged;
                resultingModel.IndexValues = indexValuesMerged;
            }

        }

    }
}
