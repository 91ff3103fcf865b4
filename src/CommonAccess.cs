using System;
using System.Collections.Generic;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Factory;
using CYVIVEX.SmartModelling.Common.Interfaces;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.SmartModelling.Common.SmartModels.Models.Proxy;

namespace CYVIVEX.SmartModelling.Common
{
    /// <summary>
    /// Hands out the library's services: the factory and the merger used throughout the library, the order in
    /// which the merger takes the model types, and a provider for a kernel environment.
    /// </summary>
    public static class CommonAccess
    {
        #region Fields

        /// <summary>
        /// One factory and one merger for the whole process; the SmartModelFactory and
        /// SmartModelMerger properties always return these same instances.
        /// </summary>
        private static readonly ISmartModelFactory smartModelFactory = new Factory.SmartModelFactory();
        private static readonly ISmartModelMerger smartModelMerger = new Merger.SmartModelMerger();

        // every concrete model type the merger handles, containers before what they contain
        // (the order in which the merger's special type mergers are registered)
        private static readonly Type[] smartModelOrderDesc = new Type[]
        {
            typeof(SMApplication),
            typeof(SMContext),
            typeof(SMScopedInstance),
            typeof(SMScopedQuery),
            typeof(SMScopedQueryItem),
            typeof(SMScopedConnection),
            typeof(SMScopedMetaClass),
            typeof(SMScopedMetaProperty),
            typeof(SMQuery),
            typeof(SMQueryItem),
            typeof(SMRelationInstance),
            typeof(SMInstance),
            typeof(SMProperty),
            typeof(SMMetaProxyProperty),
            typeof(SMMetaProxy),
            typeof(SMRelation),
            typeof(SMMetaClass),
            typeof(SMClassification),
            typeof(SMMetaClass2MetaProperty),
            typeof(SMMetaProperty),
            typeof(SMSelectiveList),
            typeof(SMSelectiveItem),
            typeof(SMUnit),
            typeof(SMUnitItem),
            typeof(SMWorkflow),
        };

        #endregion

        #region Properties

        public static ISmartModelFactory SmartModelFactory
        {
            get { return smartModelFactory; }
        }

        public static ISmartModelMerger SmartModelMerger
        {
            get { return smartModelMerger; }
        }

        /// <summary>
        /// The model types in the order the merger takes them; a model whose exact type is missing here is not merged.
        /// </summary>
        public static List<Type> SmartModelOrderDesc
        {
            // A fresh copy on every get, so a caller that sorts or edits the list cannot change
            // the order the merger uses. MergeLists matches on the exact runtime type, so a
            // subclass is only merged if it is listed itself.
            get { return new List<Type>(smartModelOrderDesc); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A provider that finds, loads and persists smart models in the given kernel environment.
        /// </summary>
        public static ISmartModelProvider SmartModelProvider(CYVIVEXEnvironment environment)
        {
            // Unlike the factory and merger, a new provider is created on each call, bound to the
            // given environment.
            return new Provider.SmartModelProvider(environment);
        }

        #endregion
    }
}
