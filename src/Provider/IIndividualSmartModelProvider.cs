/*
 * A provider for one model type: IsRelevant and GetSmartModelType say which models it handles, and
 * the other members find, persist or load them in a given CYVIVEXEnvironment.
 */
using System;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public interface IIndividualSmartModelProvider
    {
        Type GetSmartModelType();

        BaseClass FindCYVIVEXObject(CYVIVEXEnvironment environment, SMObject sm);

        Guid? Persist(CYVIVEXEnvironment environment, SMObject model);

        bool IsRelevant(SMObject model);

        SMObject Load(CYVIVEXEnvironment environment, SMObject model);
    }
}
