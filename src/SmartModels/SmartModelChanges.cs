/*
 * Holds one model and the set of change markers recorded for it, as kept by SmartModelChangeLog.
 * SpecificChanges hands out a new set on each read, so callers can enumerate it while changes are
 * being added, and they cannot alter the stored set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.SmartModels
{
    public class SmartModelChanges
    {


        SMObject smartModel;
        ISet<ISpecificChange> specificChanges = new HashSet<ISpecificChange>();

        public SmartModelChanges(SMObject smartModel, ISpecificChange firstChange)
        {
            this.smartModel = smartModel;
            this.specificChanges.Add(firstChange);
        }

        public SmartModelChanges(SMObject smartModel)
        {
            this.smartModel = smartModel;
        }

        public SMObject Model
        {
            get
            {
                return smartModel;
            }
            set
            {
                smartModel = value;
            }
        }

        public ISet<ISpecificChange> SpecificChanges
        {
            get
            {
                return new HashSet<ISpecificChange>(specificChanges);
            }
        }

        public void AddSpecificChange(ISpecificChange change)
        {
            // A marker already in the set stays a single entry.
            if (specificChanges.Contains(change))
            {
                specificChanges.Remove(change);
            }
            specificChanges.Add(change);
        }

        public void Clear()
        {
            // Clearing also drops the model reference, leaving Model null.
            specificChanges.Clear();
            smartModel = null;
        }



    }
}
