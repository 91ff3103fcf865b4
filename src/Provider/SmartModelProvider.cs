/*
 * Routes Persist, FindCYVIVEXObject and Load calls for a smart model to the provider registered
 * for that model's exact runtime type. The constructor rejects a null environment and registers a
 * fixed set of twenty-two providers. Every call then passes the environment it stored to the
 * chosen provider. Each public method takes the lock only to look up the provider and calls it
 * after the lock is released. A null model, or a type with no registered provider, gives null.
 */
using System;
using System.Collections.Generic;
using CYVIVEX.Kernel;
using CYVIVEX.Kernel.Service.Security;
using CYVIVEX.Kernel.LDA;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.Interface;
using CYVIVEX.SmartModelling.Common.Models.Proxy;
using CYVIVEX.Kernel.Content.External;
using CYVIVEX.Kernel.Service;
using CYVIVEX.Kernel.Content;
using CYVIVEX.Kernel.Content.Service;
using CYVIVEX.Kernel.SearchEngine;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    internal class SmartModelProvider : Interfaces.ISmartModelProvider
    {
        /// <summary>
        /// Guards only the dictionary; because provider work runs outside it, a slow persist does
        /// not block other lookups.
        /// </summary>
        private object providerLock = new object();
        private CYVIVEXEnvironment environment = null;
        /// <summary>
        /// Keyed by each provider's GetSmartModelType value, and Dictionary.Add throws
        /// ArgumentException on a repeated key, so two providers for one type make the constructor
        /// fail.
        /// </summary>
        private Dictionary<Type, IIndividualSmartModelProvider> individualProviders = new Dictionary<Type, IIndividualSmartModelProvider>();
        
        public SmartModelProvider(CYVIVEXEnvironment env)
        {
            if(env == null)
            {
                throw new ArgumentNullException("Environment mustn't be null.");
            }

            environment = env;

            // Registration order has no effect on dispatch, because lookup is by exact type key.
            AddIndividualSmartModelProvider(new ApplicationSmartModelProvider());
            AddIndividualSmartModelProvider(new ContextSmartModelProvider());
            AddIndividualSmartModelProvider(new ScopedInstanceSmartModelProvider());
            AddIndividualSmartModelProvider(new ScopedQuerySmartModelProvider());
            AddIndividualSmartModelProvider(new ScopedQueryItemSmartModelProvider());

            AddIndividualSmartModelProvider(new ScopedMetaClassSmartModelProvider());
            AddIndividualSmartModelProvider(new ScopedMetaPropertySmartModelProvider());

            AddIndividualSmartModelProvider(new QuerySmartModelProvider());
            AddIndividualSmartModelProvider(new QueryItemSmartModelProvider());
            AddIndividualSmartModelProvider(new InstanceSmartModelProvider());
            AddIndividualSmartModelProvider(new MetaProxySmartModelProvider());
            AddIndividualSmartModelProvider(new MetaProxyPropertySmartModelProvider());
            AddIndividualSmartModelProvider(new MetaClassSmartModelProvider());
            AddIndividualSmartModelProvider(new ClassificationSmartModelProvider());
            AddIndividualSmartModelProvider(new MetaPropertySmartModelProvider());
            AddIndividualSmartModelProvider(new SelectiveListSmartModelProvider());
            AddIndividualSmartModelProvider(new SelectiveItemSmartModelProvider());
            AddIndividualSmartModelProvider(new UnitSmartModelProvider());
            AddIndividualSmartModelProvider(new UnitItemSmartModelProvider());
            AddIndividualSmartModelProvider(new WorkflowSmartModelProvider());
            AddIndividualSmartModelProvider(new RelationSmartModelProvider());
            AddIndividualSmartModelProvider(new RelationInstanceSmartModelProvider());
        }
        
        protected void AddIndividualSmartModelProvider(IIndividualSmartModelProvider provider)
        {
            lock(providerLock)
            {
                individualProviders.Add(provider.GetSmartModelType(), provider);
            }
        }

        public Guid? Persist(SMObject model)
        {
            IIndividualSmartModelProvider currentProvider = null;
            
            lock (providerLock)
            {
                // GetType gives the exact runtime type, so a subclass of a registered smart model
                // type finds no provider and gets null.
                if (model != null && individualProviders.ContainsKey(model.GetType()))
                {
                    currentProvider = individualProviders[model.GetType()];
                }
            }

            if (currentProvider != null)
            {
                // The provider runs outside the lock with the environment captured at
                // construction.
                return currentProvider.Persist(environment, model);
            }
            else
            {
                // A null Guid means no provider handled the model, so nothing was persisted by
                // this method.
                return default(Guid?);
            }           
        }

        public BaseClass FindCYVIVEXObject(SMObject model)
        {
            IIndividualSmartModelProvider currentProvider = null;

            lock (providerLock)
            {
                if (model != null && individualProviders.ContainsKey(model.GetType()))
                {
                    currentProvider = individualProviders[model.GetType()];
                }
            }

            if (currentProvider != null)
            {
                // Same exact-type dispatch as Persist; an unmatched or null model returns null.
                return currentProvider.FindCYVIVEXObject(environment, model);
            }
            else
            {
                return null;
            }           
        }

        public SMObject Load(SMObject model)
        {
            IIndividualSmartModelProvider currentProvider = null;

            lock (providerLock)
            {
                if (model != null && individualProviders.ContainsKey(model.GetType()))
                {
                    currentProvider = individualProviders[model.GetType()];
                }
            }

            if (currentProvider != null)
            {
                // The provider's Load receives the model itself as the descriptor to load from.
                return currentProvider.Load(environment, model);
            }
            else
            {
                return null;
            }
        }
    }
}
