/*
 * Maps Relationship kernel objects to SMRelation models. Find only looks up both target meta
 * classes. Create and SaveDependencies also pass each looked-up class to
 * CreateInheritanceRecursive, together with the model class and its Parent, and then use the class
 * it returns. SaveDependencies repeats this resolution on every save and links the relationship to
 * both resulting classes, so target changes in the model reach existing relationships.
 */
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class RelationSmartModelProvider : IndividualSmartModelProvider<SMRelation, Relationship>
    {
        protected override Relationship Find(CYVIVEXEnvironment environment, SMRelation sm)
        {
            MetaClass lTargetMC = FindMetaClass(environment, sm.LeftTargetMetaClass.UBIKID, sm.LeftTargetMetaClass.Name, sm.LeftTargetMetaClass.IsSystemObject);
            MetaClass rTargetMC = FindMetaClass(environment, sm.RightTargetMetaClass.UBIKID, sm.RightTargetMetaClass.Name, sm.RightTargetMetaClass.IsSystemObject);

            // The target classes passed on may be null if they were not found.
            return FindRelation(environment, sm.UBIKID, sm.Name, lTargetMC, rTargetMC);
        }

        protected override SMRelation Load(CYVIVEXEnvironment environment, SMRelation descriptor, Relationship instance)
        {
            // The model is loaded without its left and right target class models.
            return CommonAccess.SmartModelFactory.CreateRelationSmartModel(instance, null, null);
        }

        protected override Relationship Create(CYVIVEXEnvironment environment, SMRelation sm)
        {
            MetaClass lMC = FindMetaClass(environment, sm.LeftTargetMetaClass.UBIKID, sm.LeftTargetMetaClass.Name, sm.LeftTargetMetaClass.IsSystemObject);
            // The class found above, possibly null, is replaced by the result of the inheritance
            // step for the model's class and its Parent.
            lMC = this.CreateInheritanceRecursive(environment, sm.LeftTargetMetaClass, sm.LeftTargetMetaClass.Parent, lMC);

            MetaClass rMC = FindMetaClass(environment, sm.RightTargetMetaClass.UBIKID, sm.RightTargetMetaClass.Name, sm.RightTargetMetaClass.IsSystemObject);
            rMC = this.CreateInheritanceRecursive(environment, sm.RightTargetMetaClass, sm.RightTargetMetaClass.Parent, rMC);

            // Gets the relationship if it exists, otherwise creates it, using the model's
            // namespace and the resolved left and right classes.
            return this.GetOrCreateRelation(environment, sm.UBIKID, sm.Name, sm.Namespace, lMC, rMC);
        }

        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMRelation sm, Relationship instance)
        {
            MetaClass lMC = FindMetaClass(environment, sm.LeftTargetMetaClass.UBIKID, sm.LeftTargetMetaClass.Name, sm.LeftTargetMetaClass.IsSystemObject);
            lMC = this.CreateInheritanceRecursive(environment, sm.LeftTargetMetaClass, sm.LeftTargetMetaClass.Parent, lMC);

            MetaClass rMC = FindMetaClass(environment, sm.RightTargetMetaClass.UBIKID, sm.RightTargetMetaClass.Name, sm.RightTargetMetaClass.IsSystemObject);
            rMC = this.CreateInheritanceRecursive(environment, sm.RightTargetMetaClass, sm.RightTargetMetaClass.Parent, rMC);

            // The left and right target links are rewritten on each save, using the same
            // resolution as Create.
            instance.SetLinkedObject(SystemStrings.LNKREFERENCEDLEFT, lMC);
            instance.SetLinkedObject(SystemStrings.LNKREFERENCEDRIGHT, rMC);
        }
    }
}
