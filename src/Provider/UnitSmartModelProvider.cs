/*
 * Maps unit smart models to stored Unit objects, found by UBIKID and name. Loading builds the unit
 * model with its symbol and a model for each stored unit item, each pointing back at the unit
 * model. Saving writes the symbol and detaches stored unit items whose factor does not appear in
 * the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class UnitSmartModelProvider : IndividualSmartModelProvider<SMUnit, Unit>
    {
        protected override Unit Find(CYVIVEXEnvironment environment, SMUnit sm)
        {
            return FindUnit(environment, sm.UBIKID, sm.Name);
        }
        protected override SMUnit Load(CYVIVEXEnvironment environment, SMUnit descriptor, Unit instance)
        {
            SMUnit sm = CommonAccess.SmartModelFactory.CreateUnitBaseSmartModel(instance);
            sm.Symbol = instance.Symbol;
            sm.UnitItems.Clear();
            foreach (UnitItem unitItem in instance.UnitItems)
            {
                SMUnitItem unitSM = CommonAccess.SmartModelFactory.CreateUnitItemSmartModel(unitItem, sm);
                // Equal item models are added once, but every one gets the back reference.
                if (!sm.UnitItems.Contains(unitSM))
                {
                    sm.UnitItems.Add(unitSM);
                }
                unitSM.UnitBase = sm;
            }

            return sm;
        }
        protected override Unit Create(CYVIVEXEnvironment environment, SMUnit sm)
        {
            return CreateUnit(environment, sm.UBIKID, sm.Name, sm.Namespace);
        }
        protected override void SaveDetails(CYVIVEXEnvironment environment, Unit instance, SMUnit smartModel)
        {
            base.SaveDetails(environment, instance, smartModel);
            instance.Symbol = smartModel.Symbol;
        }
        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMUnit smartModel, Unit instance)
        {
            CYVIVEXClassList<UnitItem> removeUnitItems = instance.UnitItems;
            
            SMCollection<SMUnitItem> remaining = new SMCollection<SMUnitItem>(smartModel.UnitItems, true);
            
            foreach (UnitItem item in removeUnitItems)
            {
                // Items are matched by factor alone: stored factors 1 and 1000 against a model
                // holding only 1 keep the first and detach the second. Two stored items with the
                // same factor both count as present.
                SMUnitItem existing = smartModel.UnitItems.FirstOrDefault(i => (i.Factor.Equals(item.SIFactor)));
                if (existing == null)
                {
                    // Detaching clears the item's Unit link, and the item itself stays stored.
                    item.SetLinkedObject(SystemStrings.Unit, null);
                } else
                {
                    remaining.Remove(existing);
                }
            }
        }
    }
}
