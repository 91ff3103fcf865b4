/*
 * Builds and edits models in memory with the factory and the models' own methods, without provider
 * or merger. The tests follow meta properties as they are copied onto classes, inherited by child
 * classes and instances, scoped by ACM wrappers, brought in by classifications and taken over by a
 * meta proxy, and check the change logs that class edits return. The MetaProperty helper gives
 * each meta property the same scope and a description equal to its name, so tests tell them apart
 * by name.
 */
using System;
using System.Linq;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common;
using CYVIVEX.SmartModelling.Common.Factory;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.SmartModels.Delta;
using Xunit;

namespace CYVIVEX.SmartModelling.Common.Tests
{
    /// <summary>
    /// Building models with the factory, the ACM wrappers, and editing a meta model in memory.
    /// </summary>
    public class FactoryTests
    {
        private readonly ISmartModelFactory factory = CommonAccess.SmartModelFactory;

        private SMMetaProperty MetaProperty(string name)
        {
            return factory.CreateMetaPropertySmartModel(Guid.NewGuid(), "Plant", name, name, PropertyTypes.Value);
        }

        [Fact]
        public void InstanceGetsThePropertiesOfItsClassAndParentsAndKeepsTheirValues()
        {
            var equipment = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Equipment", null);
            // AddCopyOfMetaProperty links a copy rather than the given object, as
            // MetaModelIsEditedInMemory checks with NotSame.
            equipment.AddCopyOfMetaProperty(MetaProperty("TAG"));
            var pump = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", null, equipment);
            pump.AddCopyOfMetaProperty(MetaProperty("POWER"));

            // The instance of Pump receives POWER from Pump itself and TAG from its parent
            // Equipment.
            var instance = factory.CreateInstanceSmartModelWithProperties(Guid.NewGuid(), "P-1", null, pump);
            instance["TAG"].PropertyValue = "P-100";
            // IndexValues is expected to exist on a fresh instance, so values can be added
            // directly.
            instance["TAG"].IndexValues.Add("P-100-B");

            Assert.Equal(new[] { "POWER", "TAG" }, instance.Properties.Select(p => p.Name).OrderBy(n => n));
            Assert.Same(instance, instance["POWER"].Instance);
            Assert.Equal("P-100", instance["TAG"].PropertyValue);
            Assert.Equal(new object[] { "P-100-B" }, instance["TAG"].IndexValues);
            Assert.Equal("<Activity/>", factory.CreateWorkflowSmartModel(Guid.NewGuid(), "Plant", "Flow", null, "<Activity/>").XAML);
        }

        [Fact]
        public void ScopedWrappersScopeTheMembersOfWhatTheyWrap()
        {
            var pump = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", null);
            pump.AddCopyOfMetaProperty(MetaProperty("TAG"));
            var rotating = factory.CreateClassificationSmartModel(Guid.NewGuid(), "Plant", "Rotating", null);
            rotating.AddCopyOfMetaProperty(MetaProperty("SPEED"));
            var query = factory.CreateQuerySmartModel(Guid.NewGuid(), "Plant", "Pumps", null, pump);
            query.QueryItems.Add(factory.CreateQueryItemSmartModel(Guid.NewGuid(), "Plant", "TAG", null, "=", true, "P-1", 0, query));

            // The scope is filled while Pump has only TAG; SPEED comes in later through the
            // classification, and the assertion expects both.
            var scopedPump = factory.CreateScopedMetaClassSmartModel(pump);
            scopedPump.FillInScopedMetaPropertiesFromMetaClass();
            pump.ImplementClassification(rotating);
            scopedPump.AddClassification(rotating);
            var scopedQuery = factory.CreateScopedQuerySmartModel(query);
            scopedQuery.FillInScopedQueryItemsFromQuery();

            Assert.Equal(new[] { "SPEED", "TAG" }, scopedPump.ScopedProperties.Select(p => p.SMObject.Name).OrderBy(n => n));
            // Every scoped property must point back to the scope that holds it.
            Assert.All(scopedPump.ScopedProperties, p => Assert.Same(scopedPump, p.MetaClassScope));
            Assert.Same(rotating, Assert.Single(pump.Classifications));
            Assert.Same(rotating, Assert.Single(scopedPump.ScopedClassifications));
            Assert.Same(scopedQuery, Assert.Single(scopedQuery.ScopedQueryItems).QueryScope);
            Assert.Same(pump, scopedQuery.TargetMetaClass);
        }

        [Fact]
        public void MetaModelIsEditedInMemory()
        {
            var tag = MetaProperty("TAG");
            // IndexCount and MultiLanguage are set before copying so the test can check that the
            // copy keeps them.
            tag.IndexCount = 3;
            tag.MultiLanguage = true;
            var equipment = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Equipment", null);
            // The 2 becomes the OrderID of the new link, checked below.
            equipment.AddCopyOfMetaProperty(tag, 2);
            var pump = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", null, equipment);
            var motor = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Motor", null);
            // Equipment's relation to Motor; Pump asking for the same target reuses it by name and
            // adds none of its own, while CreateNewRelation makes a second one, so AllRelations
            // counts 2.
            var drives = equipment.GetOrCreateRelation(motor);
            var rotating = factory.CreateClassificationSmartModel(Guid.NewGuid(), "Plant", "Rotating", null);
            rotating.AddCopyOfMetaProperty(MetaProperty("SPEED"));

            var copied = Assert.Single(equipment.MetaProperties);
            Assert.NotSame(tag, copied.MetaProperty);
            Assert.Equal(new object[] { 2, 3, true }, new object[] { copied.OrderID, copied.MetaProperty.IndexCount, copied.MetaProperty.MultiLanguage });
            // Pump has no own meta property, so its only entry in AllMetaProperties is TAG from
            // Equipment, marked inherited.
            Assert.True(Assert.Single(pump.AllMetaProperties()).IsInherited);
            Assert.Equal(drives.Name, pump.GetOrCreateRelation(motor).Name);
            Assert.Empty(pump.Relations);
            Assert.NotEqual(drives.Name, pump.CreateNewRelation(motor).Name);
            Assert.Equal(2, pump.AllRelations().Count);

            // ImplementClassification returns a change log in which the new link for SPEED is
            // marked Added; ExemptClassification returns a log naming SPEED as removed and leaves
            // Pump without own meta properties.
            var implemented = pump.ImplementClassification(rotating);
            Assert.True(pump.ImplementsClassification(rotating));
            Assert.Contains(Added.Instance, implemented.GetChanges(Assert.Single(pump.MetaProperties)).SpecificChanges);
            Assert.Equal("SPEED", Assert.Single(pump.ExemptClassification(rotating).RemovedModels).Name);
            Assert.Empty(pump.MetaProperties);

            // Copy is expected to give a new UBIKID and to re-point the copied links at the copy.
            var copy = (SMMetaClass)equipment.Copy();
            Assert.NotEqual(equipment.UBIKID, copy.UBIKID);
            Assert.Same(copy, Assert.Single(copy.MetaProperties).MetaClass);

            // a meta property deleted in the parent is added to the class itself again
            copied.Deleted = true;
            // Returns true because the parent's link is flagged deleted.
            Assert.True(pump.AddCopyOfMetaProperty(tag));
            Assert.Equal("TAG", Assert.Single(pump.MetaProperties).MetaProperty.Name);
        }

        [Fact]
        public void MetaProxyTakesThePropertiesOfItsTargetClass()
        {
            var pump = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", null);
            pump.AddCopyOfMetaProperty(MetaProperty("TAG"));

            // Creating the proxy with pump as target is expected to set pump.MetaProxy.
            var proxy = factory.CreateMetaProxySmartModel(Guid.NewGuid(), "Plant", "PumpProxy", null, "EXT", pump);
            proxy.FillInProxyMetaPropertiesFromMetaClass();
            // Called for TAG after the fill already covered it, yet Single below expects one proxy
            // property, so the second call must not add a duplicate.
            proxy.CreateMetaProxyProperty(pump.MetaProperties.Single().MetaProperty);

            Assert.Same(proxy, pump.MetaProxy);
            var proxyProperty = Assert.Single(proxy.MetaProxyProperties);
            Assert.Equal("TAG", proxyProperty.CYVIVEXPropertyName);
            Assert.Same(proxy, proxyProperty.MetaProxy);
        }
    }
}
