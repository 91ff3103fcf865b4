/*
 * Exercises SmartModelChangeLog together with the merger from CommonAccess. The first test fills
 * one log through Add, AddRange and AddAll, then checks that a change for a model with an already
 * logged UBIKID joins that model's entry, and that Clear and the copy constructor handle
 * RemovedModels too. The second test pushes a single model, then a collection, then two change
 * logs into one Situation, and checks that later merges update the objects already held instead of
 * replacing them.
 */
using System;
using System.Linq;
using CYVIVEX.SmartModelling.Common;
using CYVIVEX.SmartModelling.Common.Factory;
using CYVIVEX.SmartModelling.Common.Interfaces;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.SmartModels;
using CYVIVEX.SmartModelling.Common.SmartModels.Delta;
using Xunit;

namespace CYVIVEX.SmartModelling.Common.Tests
{
    /// <summary>
    /// Recording changes in a change log, and merging changes and change logs into a situation.
    /// </summary>
    public class ChangeLogTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so these are fetched again per test and
        /// nothing carries over between tests.
        /// </summary>
        private readonly ISmartModelFactory factory = CommonAccess.SmartModelFactory;
        private readonly ISmartModelMerger merger = CommonAccess.SmartModelMerger;

        /// <summary>
        /// Every workflow here shares scope and name, so two calls with the same uid give versions
        /// of one model that differ only in XAML.
        /// </summary>
        private SMWorkflow Workflow(Guid uid, string xaml)
        {
            return factory.CreateWorkflowSmartModel(uid, "Plant", "Flow", null, xaml);
        }

        [Fact]
        public void ChangeLogCollectsTheChangesOfSoftEqualModels()
        {
            var flow = Workflow(Guid.NewGuid(), "<A/>");
            var unit = factory.CreateUnitBaseSmartModel(Guid.NewGuid(), "Plant", "Power", null, "W");
            var log = new SmartModelChangeLog();
            log.Add(new SmartModelChange(flow, Added.Instance));
            log.AddRange(new[] { new SmartModelChange(unit, PropertyValueSet.Instance) });
            var other = new SmartModelChangeLog();
            // Same UBIKID as flow but XAML <B/>, so AddAll is expected to fold it into flow's
            // entry; the count of 2 below checks that no third entry appears.
            other.Add(Workflow(flow.UBIKID, "<B/>"), Removed.Instance);

            log.AddAll(other);

            Assert.Equal(2, log.Count);
            // Ordering by type name makes the check independent of the order the specific changes
            // were stored in, with Added sorting before Removed.
            Assert.Equal(new ISpecificChange[] { Added.Instance, Removed.Instance }, log.GetChanges(flow).SpecificChanges.OrderBy(c => c.GetType().Name));
            // The removed model kept is the version from the other log, recognisable by its XAML
            // <B/>, not the flow first added.
            Assert.Equal("<B/>", ((SMWorkflow)log.RemovedModels.Single()).XAML);
            Assert.Single(new SmartModelChangeLog(log).RemovedModels);
            log.Clear();
            Assert.Empty(log);
            Assert.Empty(log.RemovedModels);
        }

        [Fact]
        public void ChangesAndChangeLogsAreMergedIntoASituation()
        {
            var target = new Situation();
            var unit = factory.CreateUnitBaseSmartModel(Guid.NewGuid(), "Plant", "Power", null, "W");
            unit.UnitItems.Add(factory.CreateUnitItemSmartModel(Guid.NewGuid(), "Plant", "kW", null, 1000, 0, "kW", unit));
            var flow = Workflow(Guid.NewGuid(), "<A/>");
            var changes = new SMCollection<SMObject>();
            changes.Add(flow);
            changes.Add(factory.CreateUnitBaseSmartModel(unit.UBIKID, "Plant", "Power", null, "kW"));

            // The unit goes in first, so the same-UBIKID unit base in the collection has something
            // in target to merge into.
            merger.MergeChange(unit, target);
            merger.MergeChanges(changes, target);
            // Held so the test can check below that later merges change this object in place.
            var targetFlow = target.AllModels.OfType<SMWorkflow>().Single();
            var log = new SmartModelChangeLog();
            log.Add(Workflow(flow.UBIKID, "<B/>"), PropertyValueSet.Instance);
            merger.MergeChanges(log, target);
            Assert.Same(targetFlow, target.AllModels.OfType<SMWorkflow>().Single());
            log = new SmartModelChangeLog();
            log.Add(targetFlow, Removed.Instance);
            // The flow is Removed and the unit item ShallowRemoved; the assertions expect the unit
            // to be the only model left, with the flow moved into Deleted.
            log.Add(target.AllModels.OfType<SMUnitItem>().Single(), ShallowRemoved.Instance);
            merger.MergeChanges(log, target);

            Assert.Equal("<B/>", targetFlow.XAML);
            // Symbol kW comes from the collection's version of the unit, so the second merge
            // updated the first one rather than adding a second unit.
            Assert.Equal("kW", ((SMUnit)target.AllModels.Single()).Symbol);
            Assert.Same(targetFlow, target.Deleted.Single());
        }
    }
}
