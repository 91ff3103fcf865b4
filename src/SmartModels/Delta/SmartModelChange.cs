/*
 * Pairs a model with one change marker for SmartModelChangeLog.Add and AddRange, which unpack it
 * into that log's per-model change record.
 */
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.SmartModels.Delta
{
    public class SmartModelChange
    {
        public SmartModelChange(SMObject model, ISpecificChange change)
        {
            this.Model = model;
            this.Change = change;
        }

        public SMObject Model
        { 
            get; 
            set; 
        }

        public ISpecificChange Change 
        {
            get; 
            set; 
        }
    }
}
