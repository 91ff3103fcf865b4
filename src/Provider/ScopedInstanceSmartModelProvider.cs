/*
 * Maps a content instance and the children it has in a named view to an SMScopedInstance model.
 * Load takes the view name from the descriptor's scope context and builds one scoped child for
 * each view child. Each child gets the nearest meta class scope found along its class inheritance
 * chain. SaveDependencies reconciles children by setting or clearing the link "LNK_GENERATED_"
 * plus the parent class name on each child. Create and Delete do nothing, so this provider never
 * creates or removes content objects.
 */
using System;
using System.Linq;
using System.Reflection;

using CYVIVEX.Content;
using CYVIVEX.Content.ACM;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.ACM;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class ScopedInstanceSmartModelProvider : IndividualSmartModelProvider<SMScopedInstance, ContentClass>
    {
        protected override ContentClass Find(CYVIVEXEnvironment environment, SMScopedInstance sm)
        {
            // The instance is located through the model's SMObject class and its ID and name.
            // Anything that is not a ContentClass is reported as not found.
            RelationalObject instance = this.FindInstance(environment, sm.SMObject.MetaClass.UBIKID, sm.SMObject.MetaClass.Name, sm.SMObject.MetaClass.IsSystemObject, sm.SMObject.UBIKID, sm.SMObject.Name);

            return instance as ContentClass;
        }

        protected override SMScopedInstance Load(CYVIVEXEnvironment environment, SMScopedInstance descriptor, ContentClass instance)
        {
            SMScopedInstance result = null;
            SMContext ctx = null;
            string scopedView = null;

            if (descriptor.MetaClassScope != null &&
                descriptor.MetaClassScope.Context != null)
            {
                scopedView = descriptor.MetaClassScope.Context.ViewName;
                ctx = descriptor.MetaClassScope.Context;
            }

            // The view is looked up by name only. With no scope context the name is null, and if
            // no view is found, Load returns null.
            View scopedVP = FindView(environment, null, scopedView);

            if (scopedVP != null)
            {
                SMMetaClass mChild = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(instance.MetaClass, null);
                SMInstance child = CommonAccess.SmartModelFactory.CreateInstanceSmartModel(instance, mChild, null);
                SMScopedMetaClass parentMetaScope = CommonAccess.SmartModelFactory.CreateScopedMetaClassSmartModel(mChild);
                parentMetaScope.Name = descriptor.MetaClassScope.Name;
                parentMetaScope.Context = ctx;
                result = CommonAccess.SmartModelFactory.CreateScopedInstanceSmartModel(child, parentMetaScope);
                // Clearing makes Children hold only the instance's children in this view.
                result.Children.Clear();

                CYVIVEXClassList<ContentClass> scopedChildren = scopedVP.Children(instance);
                if (scopedChildren != null)
                {
                    foreach (ContentClass cc in scopedChildren)
                    {
                        SMMetaClass childMeta = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(cc.MetaClass, null);
                        SMInstance childInst = CommonAccess.SmartModelFactory.CreateInstanceSmartModel(cc, childMeta, null);

                        // Search scope for this content instance
                        MetaClassScope ccScope = null;
                        // Walks up the inheritance chain to the first class that has a scope.
                        // Example: C inherits from B, which inherits from A, and only B has a
                        // scope. C finds none, B matches, and the cursor stays at B, so the scope
                        // model is built from B, not C.
                        MetaClass cursor = cc.MetaClass;
                        while (cursor != null)
                        {
                            // Scopes are matched by the class name alone.
                            ccScope = this.FindMetaClassScope(environment, null, null, cursor.Name);
                            if (ccScope != null)
                            {
                                break;
                            }

                            cursor = cursor.Inheritance;
                        }

                        // If scope was found, expose its results
                        SMScopedMetaClass scopedCCMeta = null;
                        // If no class in the chain has a scope, the child is still added, with a
                        // null scope model.
                        if (ccScope != null)
                        {
                            SMMetaClass mScopeType = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(cursor, null);

                            scopedCCMeta = CommonAccess.SmartModelFactory.CreateScopedMetaClassSmartModel(mScopeType); 
                            scopedCCMeta.Name = ccScope.Name;
                            // Every child shares the parent's context rather than a context of its
                            // own scope.
                            scopedCCMeta.Context = ctx;
                        }

                        SMScopedInstance scopedChildSM = CommonAccess.SmartModelFactory.CreateScopedInstanceSmartModel(childInst, scopedCCMeta);
                        result.Children.Add(scopedChildSM);
                    }
                }
            }

            return result;
        }

        public override void Delete(CYVIVEXEnvironment environment, SMObject descriptor)
        {
            // The scoped instance will not be deleted from the server. Delete will be
            // used while an assignment is refreshed to remove scoped instances that
            // don't exist anymore. Because SO and VP are public objects, they should
            // remain on the server.
        }

        protected override ContentClass Create(CYVIVEXEnvironment environment, SMScopedInstance sm)
        {
            // Do nothing, create is not used this time
            return null;
        }

        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMScopedInstance smartModel, ContentClass instance)
        {

            // Clone children for later processing
            SMCollection<SMScopedInstance> givenChildren = new SMCollection<SMScopedInstance>(smartModel.Children, true);

            string scopedView = null;
            if (smartModel.MetaClassScope != null &&
                smartModel.MetaClassScope.Context != null)
            {
                scopedView = smartModel.MetaClassScope.Context.ViewName;
            }

            // Unlike Load, which only finds the view, this may create it, passing "GENERATED".
            View scopedVP = this.GetOrCreateView(environment, null, scopedView, "GENERATED");
            if (scopedVP != null)
            {
                CYVIVEXClassList<ContentClass> scopedChildren = scopedVP.Children(instance);
                if (scopedChildren != null)
                {
                    // Remove all children that are not referenced anymore
                    foreach (ContentClass child in scopedChildren)
                    {
                        // A match needs both the object name and its class name to agree. Example:
                        // a child "P1" of class Pump matches a model entry "P1" of class Pump, but
                        // not "P1" of class Valve.
                        SMScopedInstance existingInstanceSM = givenChildren.FirstOrDefault(item => child.Name.Equals(item.SMObject.Name) &&
                            child.MetaClass.Name.Equals(item.SMObject.MetaClass.Name));

                        // Object should be unreferenced
                        if (existingInstanceSM == null)
                        {
                            // Setting the link to null detaches the child from this parent; the
                            // child is saved inside SetACMReference.
                            SetACMReference(child, null, instance.MetaClass);
                        }
                        else
                        {
                            // Treat value as already set
                            givenChildren.Remove(existingInstanceSM);
                        }
                    }
                }

                // Create new references to existing objects
                foreach (SMScopedInstance smChild in givenChildren)
                {
                    // Objects that are not ContentClass instances are treated as not found and
                    // only logged.
                    ContentClass desiredChild = this.FindInstance(environment, smChild.SMObject.MetaClass.UBIKID, smChild.SMObject.MetaClass.Name, smChild.SMObject.MetaClass.IsSystemObject, smChild.SMObject.UBIKID, smChild.SMObject.Name) as ContentClass;

                    // Create new reference from parent (given) to child (existing)
                    if (desiredChild != null)
                    {
                        // Linking the child to this instance is what makes it appear under the
                        // parent for this class.
                        SetACMReference(desiredChild, instance, instance.MetaClass);
                    }
                    else
                    {
                        CYVIVEXKernel.LogDebugOutput(MethodInfo.GetCurrentMethod(), -1, "Expected object wasn't found.", this);
                    }
                }
            }
            else
            {
                CYVIVEXKernel.LogDebugOutput(MethodInfo.GetCurrentMethod(), -1, "Expected view wasn't found.", this);
            }
        }

        protected void SetACMReference(ContentClass child, ContentClass value, MetaClass targetMC)
        {
            if (child != null)
            {
                // The link name comes from the target class name; a class named Pump gives
                // "LNK_GENERATED_Pump". targetMC must be non-null.
                string targetLNK = "LNK_GENERATED_" + targetMC.Name;
                child.SetLinkedObject(targetLNK, value);
                // A failed save is only logged, so callers cannot tell that the link was not
                // stored.
                if (!child.Save())
                {
                    CYVIVEXKernel.LogDebugOutput(MethodInfo.GetCurrentMethod(), -1, "Object couldn't be saved.", this);
                }
            }
        }
    }
}
