/*
 * Maps workflow smart models to stored Workflow objects, found by UBIKID and name and created with
 * UBIKID, name and namespace. The workflow definition travels as XAML text: it is copied into the
 * model on load and back onto the workflow in SaveDetails. SaveDependencies does nothing.
 */
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class WorkflowSmartModelProvider : IndividualSmartModelProvider<SMWorkflow, Workflow>
    {
        protected override Workflow Find(CYVIVEXEnvironment environment, SMWorkflow sm)
        {
            return FindWorkflow(environment, sm.UBIKID, sm.Name);
        }
        protected override SMWorkflow Load(CYVIVEXEnvironment environment, SMWorkflow descriptor, Workflow instance)
        {
            SMWorkflow sm = CommonAccess.SmartModelFactory.CreateWorkflowSmartModel(instance);
            sm.XAML = instance.XAML;
            return sm;
        }
        protected override Workflow Create(CYVIVEXEnvironment environment, SMWorkflow sm)
        {
            return CreateWorkflow(environment, sm.UBIKID, sm.Name, sm.Namespace);
        }
        protected override void SaveDetails(CYVIVEXEnvironment environment, Workflow instance, SMWorkflow smartModel)
        {
            base.SaveDetails(environment, instance, smartModel);
            instance.XAML = smartModel.XAML;
        }
        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMWorkflow smartModel, Workflow instance)
        {

        }
    }
}
