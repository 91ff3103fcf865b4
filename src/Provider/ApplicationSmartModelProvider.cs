/*
 * Builds and saves the smart model of an application context and keeps its list of linked contexts
 * in step with the kernel. Load turns the kernel object into an SMApplication and fills its
 * Contexts from the kernel's current contexts. SaveDependencies goes the other way and reconciles
 * the application-to-context relationship by context name. Find and Create resolve or build the
 * kernel ApplicationContext that these two work on.
 */
using System;

using CYVIVEX.Content.ACM;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class ApplicationSmartModelProvider : IndividualSmartModelProvider<SMApplication, ApplicationContext>
    {
        protected override SMApplication Load(CYVIVEXEnvironment environment, SMApplication descriptor, ApplicationContext instance)
        {
            SMApplication result = CommonAccess.SmartModelFactory.CreateApplicationSmartModel(instance);
            // The list is emptied before filling, so Contexts holds only the context models built
            // in the loop below.
            result.Contexts.Clear();

            CYVIVEXClassList<Context> ctxList = instance.Contexts();
            foreach (Context ctx in ctxList)
            {
                SMContext smctx = CommonAccess.SmartModelFactory.CreateContextSmartModel(ctx);
                result.Contexts.Add(smctx);
            }

            return result;
        }

        protected override ApplicationContext Find(CYVIVEXEnvironment environment, SMApplication sm)
        {
            // Lookup uses both the model's UBIKID and its Name.
            return FindApp(environment, sm.UBIKID, sm.Name);
        }

        protected override ApplicationContext Create(CYVIVEXEnvironment environment, SMApplication smartModel)
        {
            ApplicationContext result;
            MetaClass mc;
            // The class used is the customized system object for application contexts, and the new
            // instance is made from it.
            environment.TryGetCustomizedSystemObject(SystemObjects.CLASS_APPLICATIONCONTEXT, out mc);
            result = (ApplicationContext)mc.CreateNewInstance();

            return result;
        }

        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMApplication smartModel, ApplicationContext instance)
        {
            // This is a working copy of the model's contexts. Each kernel match is struck from it,
            // so afterwards it holds only the contexts that still need linking.
            SMCollection<SMContext> smctxlist = new SMCollection<SMContext>(smartModel.Contexts,true);

            Relationship contextsRelation;
            environment.TryGetCustomizedSystemObject(SystemObjects.RELATIONSHIP_APPLICATIONCONTEXT2COMMONCONTEXTLISTSOURCE, out contextsRelation);

            foreach (Context kernelCtx in instance.Contexts())
            {
                // Matching is by Name only. For example, kernel contexts {A, B} against model
                // contexts {B, C} unlink A, keep B, and leave C to be added.
                SMContext smCtx = smctxlist.Find(m => m.Name.Equals(kernelCtx.Name));
                if (smCtx == null)
                {
                    instance.RemoveRelation(contextsRelation, kernelCtx);                    
                }
                else
                {
                    smctxlist.Remove(smCtx);
                }
            }

            // Add remaining contexts
            foreach (SMContext sm in smctxlist)
            {
                // Contexts that cannot be found by UBIKID or name are skipped and never linked.
                Context ctx = FindContext(environment, sm.UBIKID, sm.Name);
                if (ctx != null)
                    instance.AddRelation(contextsRelation, ctx);
            }
        }
    }
}
