/*
 * Maps QueryItem kernel objects to SMQueryItem models. Items are found and created by UBIKID and
 * name, loaded without a parent query, and saved by copying the filter fields; nothing is written
 * as a dependency.
 */
using System;

using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class QueryItemSmartModelProvider : IndividualSmartModelProvider<SMQueryItem, QueryItem>
    {
        protected override QueryItem Find(CYVIVEXEnvironment environment, SMQueryItem sm)
        {
            return this.FindQueryItem(environment, sm.UBIKID, sm.Name);
        }

        protected override SMQueryItem Load(CYVIVEXEnvironment environment, SMQueryItem descriptor, QueryItem instance)
        {
            // The parent is null here; the query provider passes its own query model when it loads
            // items as children.
            return CommonAccess.SmartModelFactory.CreateQueryItemSmartModel(instance, null);
        }

        protected override QueryItem Create(CYVIVEXEnvironment environment, SMQueryItem sm)
        {
            return CreateQueryItem(environment, sm.UBIKID, sm.Name, sm.Namespace);
        }

        protected override void SaveDetails(CYVIVEXEnvironment environment, QueryItem instance, SMQueryItem smartModel)
        {
            // The base details are written first, and the four fields below are set after them.
            base.SaveDetails(environment, instance, smartModel);

            // Change static content (property values)
            instance.LogicalAnd = smartModel.Link == "AND";
            instance.Operator = smartModel.Operator;
            instance.FilterValue = smartModel.FilterValue;
            // OrderID is stored as the item's Index, which holds the item's place within its
            // query.
            instance.Index = smartModel.OrderID;
        }

        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMQueryItem smartModel, QueryItem instance)
        {

        }
    }
}
