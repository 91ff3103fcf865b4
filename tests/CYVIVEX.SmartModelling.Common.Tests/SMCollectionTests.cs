/*
 * Checks that SMCollection finds, replaces and removes models by soft equality instead of object
 * identity, using models from CommonAccess.SmartModelFactory that share a namespace and name but
 * carry fresh Guids. Each test builds its own collection, and the constructor arguments and the
 * kind of each model decide what counts as a match.
 */
using System;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common;
using CYVIVEX.SmartModelling.Common.Models;
using Xunit;

namespace CYVIVEX.SmartModelling.Common.Tests
{
    public class SMCollectionTests
    {
        [Fact]
        public void FactoryModelIsFoundAgainBySoftIdentity()
        {
            var factory = CommonAccess.SmartModelFactory;
            var pump = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", "A pump");
            var collection = new SMCollection<SMObject>();
            collection.Add(pump);
            collection.Add(factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Valve", "A valve"));

            // A new Guid and a null description leave only namespace and name in common with pump,
            // so the find can only succeed through those two values.
            var descriptor = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", null);

            Assert.Same(pump, collection.FindSoftEquivalent(descriptor));
        }

        [Fact]
        public void AddReplacesASoftEqualModelAndKeysFindIt()
        {
            var factory = CommonAccess.SmartModelFactory;
            var collection = new SMCollection<SMObject>();
            collection.Add(factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", "first"));
            var pump = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", "second");
            // The "second" pump is soft-equal to the "first" and takes its place, so the
            // collection holds only this pump and the valve, a count of 2.
            collection.Add(pump);
            collection.Add(factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Valve", null));
            var plain = new SMCollection<SMObject>(false, false);
            plain.Add(pump);

            Assert.Equal(2, collection.Count);
            Assert.Same(pump, collection.FindFirstSoftEquivalent("Pump"));
            Assert.Same(pump, Assert.Single(collection.Find("Pump", typeof(SMMetaClass))));
            // The lowercase fragment "pu" yields "Pump" and not "Valve".
            Assert.Equal(new object[] { "Pump" }, collection.GetStringKeys("pu"));
            bool containsSoftEqual = collection.Contains(factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", null));
            Assert.True(containsSoftEqual);
            // A separate soft-equal model removes the stored pump, so the next lookup by name
            // returns null.
            Assert.True(collection.Remove(factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", null)));
            Assert.Null(collection.FindFirstSoftEquivalent("Pump"));
            // The collection built with both arguments false does not remove pump when given a
            // soft-equal copy.
            Assert.False(plain.Remove(factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", null)));
            // a copy matches as the original does: without soft equality both soft-equal models stay
            plain.Add(factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", null));
            Assert.Equal(2, plain.ThreadsafeCopy().Count);
        }

        [Fact]
        public void SoftEqualitySwitchesDecideWhichModelsMatch()
        {
            var factory = CommonAccess.SmartModelFactory;
            var tag = factory.CreateMetaPropertySmartModel(Guid.NewGuid(), "Plant", "TAG", null, PropertyTypes.Value);
            var pump = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", null);
            var p1 = factory.CreateInstanceSmartModelWithoutProperties(Guid.NewGuid(), "Plant", "P-1", null, pump);
            var collection = new SMCollection<SMObject>();
            collection.AddAll(new SMObject[] { tag, pump, p1 });
            var renamed = factory.CreateInstanceSmartModelWithoutProperties(Guid.NewGuid(), "Plant", "P-1 renamed", null, pump);
            renamed.PreviousUBIKID = p1.UBIKID;
            var systemPump = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", null);
            systemPump.IsSystemObject = true;

            // The same UBIKID is enough for a match, even with another namespace, name and
            // property type.
            Assert.Same(tag, collection.FindSoftEquivalent(factory.CreateMetaPropertySmartModel(tag.UBIKID, "Other", "TAG2", null, PropertyTypes.Unit)));
            // The same name under another namespace with a new Guid finds nothing.
            Assert.Null(collection.FindSoftEquivalent(factory.CreateMetaPropertySmartModel(Guid.NewGuid(), "Other", "TAG", null, PropertyTypes.Value)));
            Assert.Same(p1, collection.FindSoftEquivalent(factory.CreateInstanceSmartModelWithoutProperties(p1.UBIKID, "Other", "P-2", null)));
            // An instance with the same namespace, name and class but a new Guid does not match,
            // while the same UBIKID does (previous assert).
            Assert.Null(collection.FindSoftEquivalent(factory.CreateInstanceSmartModelWithoutProperties(Guid.NewGuid(), "Plant", "P-1", null, pump)));
            // PreviousUBIKID carries p1's ID, so the renamed instance still finds p1.
            Assert.Same(p1, collection.FindSoftEquivalent(renamed));
            // The kind of model matters: a classification named like the Pump meta class does not
            // match it.
            Assert.Null(collection.FindSoftEquivalent(factory.CreateClassificationSmartModel(Guid.NewGuid(), "Plant", "Pump", null)));
            // Setting IsSystemObject is enough to make an otherwise soft-equal Pump find nothing.
            Assert.Null(collection.FindSoftEquivalent(systemPump));
        }
    }
}
