using System;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Interfaces
{
    /**
     * <summary>Provides means to find objects in a kernel context and persist 
     * them as kernel objects.</summary>
     */
    public interface ISmartModelProvider
    {
        //Persist to kernel
        Guid? Persist(SMObject model);

        //Obtain in-depth details of the given model
        SMObject Load(SMObject descriptor);

        //Search kernel
        BaseClass FindCYVIVEXObject(SMObject model);
    }
}
