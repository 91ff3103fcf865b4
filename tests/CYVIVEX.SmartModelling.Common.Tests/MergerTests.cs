/*
 * Drives the merger from CommonAccess and the Situation type. MetaClass and Of build small inputs,
 * and EveryKind builds one situation that reaches every model kind through links from a few
 * top-level models. Tests merge a major situation with a minor one under different detail modes
 * and removal options, check that results share no objects with their input, clone models and
 * situations deep and shallow, and check cancellation with a token cancelled before the merge
 * starts. Finally a situation is split into its meta data, content and ACM parts.
 */
using System;
using System.Linq;
using System.Threading;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common;
using CYVIVEX.SmartModelling.Common.Factory;
using CYVIVEX.SmartModelling.Common.Interfaces;
using CYVIVEX.SmartModelling.Common.Merger;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.SmartModelling.Common.SmartModels.Models.Proxy;
using Xunit;

namespace CYVIVEX.SmartModelling.Common.Tests
{
    /// <summary>
    /// Merging and cloning situations and models, and the rules a merge follows.
    /// </summary>
    public class MergerTests
    {
        private readonly ISmartModelFactory factory = CommonAccess.SmartModelFactory;
        private readonly ISmartModelMerger merger = CommonAccess.SmartModelMerger;

        /// <summary>
        /// Every class made here is named and described Pump; only uid and meta properties vary, so
        /// two calls with one uid give two versions of the same class.
        /// </summary>
        private SMMetaClass MetaClass(Guid uid, params string[] metaProperties)
        {
            var metaClass = factory.CreateMetaClassSmartModel(uid, "Plant", "Pump", "Pump");
            foreach (string name in metaProperties)
            {
                metaClass.AddCopyOfMetaProperty(factory.CreateMetaPropertySmartModel(Guid.NewGuid(), "Plant", name, null, PropertyTypes.Value));
            }
            return metaClass;
        }

        /// <summary>
        /// Only the given models are added to AllModels; whatever they link to stays reachable
        /// through those links alone.
        /// </summary>
        private static Situation Of(params SMObject[] models)
        {
            var situation = new Situation();
            foreach (SMObject model in models)
            {
                situation.AllModels.Add(model);
            }
            return situation;
        }

        /// <summary>
        /// A situation with a model of every kind, each linked to the others as a caller would build them.
        /// </summary>
        private Situation EveryKind()
        {
            var equipment = MetaClass(Guid.NewGuid(), "TAG");
            // Renamed because the helper always names a class Pump.
            equipment.Name = "Equipment";
            var tag = equipment.MetaProperties.Single().MetaProperty;
            // Unusual values so the merge test can see that OrderID 4 and IndexCount 3 came
            // through.
            tag.OrderID = 4;
            tag.IndexCount = 3;
            var pump = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", null, equipment);
            var kilowatt = factory.CreateUnitItemSmartModel(Guid.NewGuid(), "Plant", "kW", null, 1000, 0, "kW", factory.CreateUnitBaseSmartModel(Guid.NewGuid(), "Plant", "Power", null, "W"));
            // The unit item is built with its base and then added to the base's UnitItems, so the
            // link runs both ways.
            kilowatt.UnitBase.UnitItems.Add(kilowatt);
            var power = factory.CreateMetaPropertySmartModel(Guid.NewGuid(), "Plant", "POWER", null, PropertyTypes.Unit);
            power.UnitItem = kilowatt;
            var colours = factory.CreateSelectiveListSmartModel(Guid.NewGuid(), "Plant", "Colours", null, PropertyTypes.Value);
            colours.SelectiveItems.Add(factory.CreateSelectiveItemSmartModel(Guid.NewGuid(), "Plant", "Red", null, "R", colours));
            var colour = factory.CreateMetaPropertySmartModel(Guid.NewGuid(), "Plant", "COLOUR", null, PropertyTypes.Value);
            colour.SelectiveList = colours;
            // These links use the meta properties themselves, not copies, so POWER keeps its unit
            // item and COLOUR its list.
            pump.MetaProperties.Add(factory.CreateMetaClass2MetaPropertySmartModel(Guid.NewGuid(), pump, power));
            pump.MetaProperties.Add(factory.CreateMetaClass2MetaPropertySmartModel(Guid.NewGuid(), pump, colour));
            pump.AddClassification(factory.CreateClassificationSmartModel(Guid.NewGuid(), "Plant", "Rotating", null));
            // One relation from Pump to Equipment, used again by the scoped connection and the
            // relation instance.
            var standsIn = pump.CreateNewRelation(equipment);
            var p1 = factory.CreateInstanceSmartModelWithProperties(Guid.NewGuid(), "P-1", null, pump);
            p1["TAG"].PropertyValue = "P-100";
            p1["TAG"].IndexValues.Add("P-100-B");
            var e1 = factory.CreateInstanceSmartModelWithProperties(Guid.NewGuid(), "E-1", null, equipment);
            var query = factory.CreateQuerySmartModel(Guid.NewGuid(), "Plant", "Pumps", null, pump);
            query.QueryItems.Add(factory.CreateQueryItemSmartModel(Guid.NewGuid(), "Plant", "TAG", null, "=", true, "P-100", 0, query));
            var proxy = factory.CreateMetaProxySmartModel(Guid.NewGuid(), "Plant", "PumpProxy", null, "EXT", pump);
            // The merge test later expects this proxy to hold two proxy properties.
            proxy.FillInProxyMetaPropertiesFromMetaClass();
            var application = factory.CreateApplicationSmartModel(Guid.NewGuid(), "Plant", "App", null);
            var context = factory.CreateContextSmartModel(Guid.NewGuid(), "Plant", "Operation", null);
            application.Contexts.Add(context);
            var scopedPump = factory.CreateScopedMetaClassSmartModel(pump);
            scopedPump.Context = context;
            // The merge test expects three scoped properties here, one more than Pump's two own
            // links.
            scopedPump.FillInScopedMetaPropertiesFromMetaClass();
            var scopedQuery = factory.CreateScopedQuerySmartModel(query);
            scopedQuery.FillInScopedQueryItemsFromQuery();
            context.AllScopes.Add(scopedPump);
            context.AllScopes.Add(scopedQuery);
            context.AllConnections.Add(factory.CreateScopedConnectionSmartModel(Guid.NewGuid(), "Plant", "Parts", null, equipment, pump, context, standsIn));
            context.RootObjects.Add(factory.CreateScopedInstanceSmartModel(p1, scopedPump));
            // Only nine models go into AllModels; units, lists, meta properties, classifications,
            // contexts and scopes are reachable only through links, so the merge has to follow
            // them.
            return Of(application, equipment, pump, p1, e1, factory.CreateRelationInstanceSmartModel(p1, e1, standsIn), query, proxy,
                factory.CreateWorkflowSmartModel(Guid.NewGuid(), "Plant", "Flow", null, "<Activity/>"));
        }

        [Fact]
        public void MergeBringsEveryModelKindThroughWithItsDetailsAndDependencies()
        {
            var source = EveryKind();
            var sourcePump = source.AllModels.OfType<SMMetaClass>().Single(c => c.Name == "Pump");

            var result = merger.Merge(source, new Situation()).AllModels;

            // The number of distinct types in the result must equal the count in
            // SmartModelOrderDesc, so every kind listed there comes through.
            Assert.Equal(CommonAccess.SmartModelOrderDesc.Count, result.Select(m => m.GetType()).Distinct().Count());
            // No object in the result may be a source object, compared by reference.
            Assert.DoesNotContain(result, m => source.AllModels.Any(s => ReferenceEquals(s, m)));
            // The source pump still points to the source proxy, so merging left the source
            // untouched.
            Assert.Same(source.AllModels.OfType<SMMetaProxy>().Single(), sourcePump.MetaProxy);
            var pump = result.OfType<SMMetaClass>().Single(c => c.Name == "Pump");
            var p1 = result.OfType<SMInstance>().Single(i => i.Name == "P-1");
            var tag = result.OfType<SMMetaProperty>().Single(p => p.Name == "TAG");
            Assert.Equal(new object[] { 4, 3 }, new object[] { tag.OrderID, tag.IndexCount });
            Assert.Same(result.OfType<SMMetaClass>().Single(c => c.Name == "Equipment"), pump.Parent);
            // Pump's two own links, one classification and one relation.
            Assert.Equal(new object[] { 2, 1, 1 }, new object[] { pump.MetaProperties.Count, pump.Classifications.Count, pump.Relations.Count });
            Assert.Same(pump, pump.MetaProxy.TargetMetaClass);
            Assert.Equal(2, pump.MetaProxy.MetaProxyProperties.Count);
            Assert.Same(pump, p1.MetaClass);
            Assert.Equal("P-100", p1["TAG"].PropertyValue);
            Assert.Equal(new object[] { "P-100-B" }, p1["TAG"].IndexValues);
            Assert.Same(p1, result.OfType<SMRelationInstance>().Single().LeftInstance);
            Assert.Equal("=", result.OfType<SMQuery>().Single().QueryItems.Single().Operator);
            Assert.Equal("R", result.OfType<SMSelectiveList>().Single().SelectiveItems.Single().Value);
            Assert.Equal(1000, result.OfType<SMUnit>().Single().UnitItems.Single().Factor);
            Assert.Equal("<Activity/>", result.OfType<SMWorkflow>().Single().XAML);
            var context = result.OfType<SMApplication>().Single().Contexts.Single();
            // Two scopes, one connection and one root object in the merged context.
            Assert.Equal(new object[] { 2, 1, 1 }, new object[] { context.AllScopes.Count, context.AllConnections.Count, context.RootObjects.Count });
            Assert.Same(pump, result.OfType<SMScopedMetaClass>().Single().SMObject);
            Assert.Equal(3, result.OfType<SMScopedMetaClass>().Single().ScopedProperties.Count);
            Assert.Same(p1, result.OfType<SMScopedInstance>().Single().SMObject);
            var scopedQuery = result.OfType<SMScopedQuery>().Single();
            Assert.Same(scopedQuery, scopedQuery.ScopedQueryItems.Single().QueryScope);
        }

        /// <summary>
        /// Each row gives the expected Description and XAML when both sides set them, then when the
        /// major side leaves them null; under MAJOR_ONLY the major null wins, while
        /// MERGE_PREFERRING_MAJOR falls back to minor.
        /// </summary>
        [Theory]
        [InlineData(MergeMode.MAJOR_ONLY, "major", null)]
        [InlineData(MergeMode.MINOR_ONLY, "minor", "minor")]
        [InlineData(MergeMode.MERGE_PREFERRING_MAJOR, "major", "minor")]
        [InlineData(MergeMode.MERGE_PREFERRING_MINOR, "minor", "minor")]
        public void MergeModeDecidesWhoseDetailsWin(MergeMode mode, string whenBothSet, string whenMajorUnset)
        {
            var uid = Guid.NewGuid();
            // All three workflows share one uid, so the merger treats each pair as versions of one
            // model.
            var major = factory.CreateWorkflowSmartModel(uid, "Plant", "Flow", "major", "major");
            var minor = factory.CreateWorkflowSmartModel(uid, "Plant", "Flow", "minor", "minor");
            var unset = factory.CreateWorkflowSmartModel(uid, "Plant", "Flow", null, null);

            var both = (SMWorkflow)merger.Merge(Of(major), Of(minor), detailsMergeMode: mode).AllModels.Single();
            var majorUnset = (SMWorkflow)merger.Merge(Of(unset), Of(minor), detailsMergeMode: mode).AllModels.Single();

            Assert.Equal(new[] { whenBothSet, whenBothSet }, new[] { both.Description, both.XAML });
            Assert.Equal(new[] { whenMajorUnset, whenMajorUnset }, new[] { majorUnset.Description, majorUnset.XAML });
        }

        [Fact]
        public void MoreSpecifiedModelWinsOverADescriptor()
        {
            var uid = Guid.NewGuid();
            var specified = MetaClass(uid, "TAG");
            // Marked as carrying its dependencies, unlike the bare descriptor with the same uid.
            specified.AreDirectDependenciesSpecified = true;
            var descriptor = factory.CreateMetaClassSmartModel(uid, "Plant", "Pump", "descriptor only");
            var instance = factory.CreateInstanceSmartModelWithoutProperties(Guid.NewGuid(), "Plant", "P-1", null, descriptor);

            // The descriptor is on the major side under MAJOR_ONLY, yet the merged class is
            // expected to take description Pump and TAG from the more specified minor version.
            var acrossSides = merger.Merge(Of(descriptor), Of(specified), detailsMergeMode: MergeMode.MAJOR_ONLY);
            // Here the instance points at the descriptor while the specified class sits in the
            // same situation; the instance's class after merging must carry TAG.
            var withinASide = merger.Merge(Of(instance, specified), new Situation());

            var merged = acrossSides.AllModels.OfType<SMMetaClass>().Single();
            Assert.Equal("Pump", merged.Description);
            Assert.Equal("TAG", merged.MetaProperties.Single().Name);
            Assert.Equal("TAG", withinASide.AllModels.OfType<SMInstance>().Single().MetaClass.MetaProperties.Single().Name);
        }

        [Fact]
        public void RemoveFlagsFilterAndToRemoveDropModels()
        {
            var uid = Guid.NewGuid();
            var majorPump = MetaClass(uid, "TAG");
            var minorPump = MetaClass(uid, "TAG", "SPEED");
            var deleted = factory.CreateWorkflowSmartModel(Guid.NewGuid(), "Plant", "Old", null, null);
            deleted.Deleted = true;
            var majorOnly = factory.CreateWorkflowSmartModel(Guid.NewGuid(), "Plant", "MajorOnly", null, null);
            var minorOnly = factory.CreateWorkflowSmartModel(Guid.NewGuid(), "Plant", "MinorOnly", null, null);
            // The major side holds Pump with TAG, the deleted Old and MajorOnly; the minor side
            // holds Pump with TAG and SPEED and MinorOnly.
            var major = Of(majorPump, deleted, majorOnly);
            var minor = Of(minorPump, minorOnly);
            var toRemove = new SMCollection<SMObject>();
            toRemove.Add(minorOnly);
            // Meta properties and their links are left out so only top-level names are compared.
            Func<Situation, string> names = s => string.Join(",", s.AllModels.Where(m => !(m is SMMetaProperty || m is SMMetaClass2MetaProperty)).Select(m => m.Name).OrderBy(n => n));
            Func<Situation, int> pumpProperties = s => s.AllModels.OfType<SMMetaClass>().Single().MetaProperties.Count;

            Assert.Equal("MajorOnly,MinorOnly,Old,Pump", names(merger.Merge(major, minor)));
            // Without options the merged Pump has both TAG and SPEED.
            Assert.Equal(2, pumpProperties(merger.Merge(major, minor)));
            var removeDeleted = merger.Merge(major, minor, removeDeleted: true);
            // Old leaves AllModels and is listed in Deleted instead.
            Assert.Equal("MajorOnly,MinorOnly,Pump", names(removeDeleted));
            Assert.Equal("Old", removeDeleted.Deleted.Single().Name);
            // Models found only on the major side, Old and MajorOnly, are dropped.
            Assert.Equal("MinorOnly,Pump", names(merger.Merge(major, minor, removeMajorOnlyModels: true)));
            // SPEED exists only on the minor side, so Pump keeps one meta property.
            Assert.Equal(1, pumpProperties(merger.Merge(major, minor, removeMinorOnlyModels: true)));
            // Models matching the predicate, here Pump, are left out of the result.
            Assert.Equal("MajorOnly,MinorOnly,Old", names(merger.Merge(major, minor, filterPredicate: m => m is SMMetaClass)));
            var removed = merger.Merge(major, minor, toRemove: toRemove);
            Assert.Equal("MajorOnly,Old,Pump", names(removed));
            // The model named in toRemove is dropped and listed in Deleted.
            Assert.Equal("MinorOnly", removed.Deleted.Single().Name);
        }

        [Fact]
        public void MergeStopsOnACancelledToken()
        {
            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();

            // The token is cancelled before the call, so the merge must throw instead of returning
            // a result.
            Assert.Throws<OperationCanceledException>(() => merger.Merge(Of(MetaClass(Guid.NewGuid())), new Situation(), cancelToken: cancelled.Token));
        }

        [Fact]
        public void CloneCopiesAModelDeepOrShallowAndASituationWhole()
        {
            var pump = MetaClass(Guid.NewGuid(), "TAG");
            // With dependencies marked as specified, the deep clone brings the meta property
            // along; the shallow clone has none and counts only as a descriptor.
            pump.AreDirectDependenciesSpecified = true;
            pump.Tags["origin"] = "test";
            var situation = Of(pump, factory.CreateInstanceSmartModelWithProperties(Guid.NewGuid(), "P-1", null, pump));

            var deep = (SMMetaClass)merger.Clone(pump);
            var shallow = (SMMetaClass)merger.Clone(pump, isShallowClone: true);
            var clonedSituation = situation.Clone();

            Assert.NotSame(pump, deep);
            // Unlike Copy in the factory tests, a clone keeps the UBIKID.
            Assert.Equal(pump.UBIKID, deep.UBIKID);
            Assert.NotSame(pump.MetaProperties.Single().MetaProperty, deep.MetaProperties.Single().MetaProperty);
            // Tags are carried into the deep clone.
            Assert.Equal("test", deep.Tags["origin"]);
            Assert.Empty(shallow.MetaProperties);
            Assert.Equal(GradeOfSpecification.DESCRIPTOR_SPECIFIED, shallow.GradeOfSpecification);
            // the dependencies come along: the meta property, its link to the class and the instance's property
            Assert.Equal(situation.AllModels.Count + 3, clonedSituation.AllModels.Count);
            // The cloned situation must share no object with the original, compared by reference.
            Assert.DoesNotContain(clonedSituation.AllModels, m => situation.AllModels.Any(s => ReferenceEquals(s, m)));
        }

        [Fact]
        public void SituationSplitsIntoMetaDataContentAndACM()
        {
            var pump = MetaClass(Guid.NewGuid());
            var instance = factory.CreateInstanceSmartModelWithoutProperties(Guid.NewGuid(), "Plant", "P-1", null, pump);
            // The scoped instance is made from the instance alone, without a scope.
            var situation = Of(pump, instance, factory.CreateContextSmartModel(Guid.NewGuid(), "Plant", "Operation", null), factory.CreateScopedInstanceSmartModel(instance));

            Assert.Same(pump, situation.MetaData.Single());
            Assert.Same(instance, situation.Content.Single());
            // Sorted by type name so the check ignores the order in which ACM lists its models.
            Assert.Equal(new[] { typeof(SMContext), typeof(SMScopedInstance) }, situation.ACM.Select(m => m.GetType()).OrderBy(t => t.Name));
        }
    }
}
