/*
 * Maps unit item smart models to stored UnitItem objects, each tied to an SI base unit with a
 * factor, offset and symbol. An item is found by its base unit's UBIKID and name plus its factor.
 * Create and SaveDependencies share one step: find or create the base unit, link it through the
 * Unit property and save it. SaveDetails writes factor, offset and symbol.
 */
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class UnitItemSmartModelProvider : IndividualSmartModelProvider<SMUnitItem, UnitItem>
    {
        protected override UnitItem Find(CYVIVEXEnvironment environment, SMUnitItem sm)
        {
            return FindUnitItem(environment, sm.UnitBase?.UBIKID, sm.UnitBase?.Name, sm.Factor);
        }
        protected override SMUnitItem Load(CYVIVEXEnvironment environment, SMUnitItem descriptor, UnitItem instance)
        {
            SMUnit unitBase = null;

            // When the item has no linked SI unit, or the lookup fails, the model gets a null unit
            // base.
            Unit siBase = FindUnit(environment, instance.SIUnit?.UID, instance.SIUnit?.Name);

            unitBase = siBase == null ? null : CommonAccess.SmartModelFactory.CreateUnitBaseSmartModel(siBase);

            SMUnitItem sm = CommonAccess.SmartModelFactory.CreateUnitItemSmartModel(instance, unitBase);
            sm.Factor = instance.SIFactor;
            sm.Offset = instance.SIOffset;
            sm.Symbol = instance.Symbol;

            return sm;
        }
        protected override UnitItem Create(CYVIVEXEnvironment environment, SMUnitItem sm)
        {
            MetaClass metaClass;
            environment.TryGetCustomizedSystemObject(SystemObjects.UnitItems, out metaClass);
            // Create sets name, factor and offset but not the symbol, which SaveDetails writes.
            UnitItem instance = (UnitItem)metaClass.CreateNewInstance();
            instance.Name = sm.Name;
            
            instance.SIFactor = sm.Factor;
            instance.SIOffset = sm.Offset;

            Unit siBase = null;
            if (sm.UnitBase != null)
            {
                siBase = FindUnit(environment, sm.UnitBase.UBIKID, sm.UnitBase.Name);
                if (siBase == null)
                {
                    siBase = CreateUnit(environment, sm.UnitBase.UBIKID, sm.UnitBase.Name, sm.UnitBase.Namespace);
                }
                instance.SetLinkedObject(SystemStrings.Unit, siBase);
                siBase.Save();
            }
            
            return instance;
        }

        protected override void SaveDetails(CYVIVEXEnvironment environment, UnitItem instance, SMUnitItem smartModel)
        {
            base.SaveDetails(environment, instance, smartModel);

            instance.SIFactor = smartModel.Factor;
            instance.SIOffset = smartModel.Offset;
            instance.Symbol = smartModel.Symbol;
        }

        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMUnitItem smartModel, UnitItem instance)
        {
            // A linked SI unit that is not saved yet is only saved; otherwise the link is resolved
            // again from the model's unit base.
            if (instance.SIUnit != null && !instance.SIUnit.IsSaved())
            {
                instance.SIUnit.Save();
            } else
            {
                Unit siBase = null;
                // Without a unit base in the model the current link is left unchanged.
                if (smartModel.UnitBase != null)
                {
                    siBase = FindUnit(environment, smartModel.UnitBase.UBIKID, smartModel.UnitBase.Name);
                    if (siBase == null)
                    {
                        siBase = CreateUnit(environment, smartModel.UnitBase.UBIKID, smartModel.UnitBase.Name, smartModel.UnitBase.Namespace);
                    }
                    instance.SetLinkedObject(SystemStrings.Unit, siBase);
                    siBase.Save();
                }
            }
        }
    }
}
