using System;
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

            var descriptor = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", null);

            Assert.Same(pump, collection.FindSoftEquivalent(descriptor));
        }
    }
}
