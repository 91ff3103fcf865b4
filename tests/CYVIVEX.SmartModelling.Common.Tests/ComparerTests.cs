/*
 * Checks the comparers used for ordering models and the wrappers that turn kernel enum values into
 * smart model values. The first test builds a three-level parent chain of meta classes and four
 * kinds of ordered members created in scrambled order, sorts each list with its comparer and
 * compares names against the expected order. The second test checks that GetInstance hands out one
 * shared object per kernel value and how ACM enums map to numeric status values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common;
using CYVIVEX.SmartModelling.Common.Merger;
using CYVIVEX.SmartModelling.Common.Merger.SpecialType;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.SmartModelling.Common.Models.Enum;
using CYVIVEX.SmartModelling.Common.SmartModels.Models.Enum;
using Xunit;

namespace CYVIVEX.SmartModelling.Common.Tests
{
    /// <summary>
    /// Sorting models, and mapping kernel values to smart model values.
    /// </summary>
    public class ComparerTests
    {
        [Fact]
        public void ParentsSortBeforeChildrenAndMembersByOrderID()
        {
            var factory = CommonAccess.SmartModelFactory;
            var equipment = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Equipment", null);
            var pump = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", null, equipment);
            // Listed child first (Booster, Pump, Equipment), so the comparer has to put each
            // parent ahead of the class that inherits from it.
            var models = new List<ISMObject> { factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Booster", null, pump), pump, equipment };
            var metaProperties = new List<SMMetaProperty>();
            var scopedProperties = new List<SMScopedMetaProperty>();
            var scopedItems = new List<SMScopedQueryItem>();
            var links = new List<SMMetaClass2MetaProperty>();
            // Creating orders 2, 0, 1 means neither an untouched list nor a reversed one (1, 0, 2)
            // would pass the assertions below.
            foreach (int order in new[] { 2, 0, 1 })
            {
                // The name carries the order, P0 to P2, so assertions can compare names instead of
                // OrderID values.
                var metaProperty = factory.CreateMetaPropertySmartModel(Guid.NewGuid(), "Plant", "P" + order, null, PropertyTypes.Value);
                metaProperty.OrderID = order;
                metaProperties.Add(metaProperty);
                scopedProperties.Add(factory.CreateScopedMetaPropertySmartModel(metaProperty));
                // Each wrapper and link gets its OrderID set on its own; the test does not rely on
                // it being taken from the wrapped model.
                scopedProperties.Last().OrderID = order;
                scopedItems.Add(factory.CreateScopedQueryItemSmartModel(factory.CreateQueryItemSmartModel(Guid.NewGuid(), "Plant", "P" + order, null)));
                scopedItems.Last().OrderID = order;
                // The assertion below expects each link's Name to match the name of the meta
                // property it links.
                links.Add(factory.CreateMetaClass2MetaPropertySmartModel(Guid.NewGuid(), pump, metaProperty));
                links.Last().OrderID = order;
            }

            models.Sort(new InheritanceAwareSmartModelComparer(null));
            metaProperties.Sort(new SMMetaPropertyComparer());
            scopedProperties.Sort(new SMScopedMetaPropertyComparer());
            scopedItems.Sort(new SMScopedQueryItemComparer());
            links.Sort(new SMMetaClass2MetaPropertyComparer());

            Assert.Equal(new[] { "Equipment", "Pump", "Booster" }, models.Select(m => m.Name));
            var sorted = new[] { "P0", "P1", "P2" };
            Assert.Equal(sorted, metaProperties.Select(m => m.Name));
            Assert.Equal(sorted, scopedProperties.Select(m => m.Name));
            Assert.Equal(sorted, scopedItems.Select(m => m.Name));
            Assert.Equal(sorted, links.Select(m => m.Name));
        }

        [Fact]
        public void KernelValuesMapToSmartModelValues()
        {
            // GetInstance is expected to return the very same object each time it is given the
            // same kernel value, which the Same assertions check.
            var unit = SMPropertyTypes.GetInstance(PropertyTypes.Unit);
            // The operator is picked only by its numeric value; the test just checks that the same
            // value comes back out as CYVIVEXValue.
            var op = SMQueryOperator.GetInstance((QuerySearchItemOperator)2);

            Assert.Same(unit, SMPropertyTypes.GetInstance(PropertyTypes.Unit));
            // Value is the enum's integer, CYVIVEXValue the kernel enum itself, and Description
            // its name, here "Unit".
            Assert.Equal(new object[] { PropertyTypes.Unit, (int)PropertyTypes.Unit, "Unit" }, new object[] { unit.CYVIVEXValue, unit.Value, unit.Description });
            Assert.Same(op, SMQueryOperator.GetInstance((QuerySearchItemOperator)2));
            Assert.Equal((QuerySearchItemOperator)2, op.CYVIVEXValue);
            // The four visibilities are listed in order and expected to map to 0 to 3.
            Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { ACMVisibility.NOTPUBLISHED, ACMVisibility.HIDDEN, ACMVisibility.VISIBLE, ACMVisibility.WRITABLE }.Select(v => v.GetSMACMStatus().Value));
            Assert.Equal("Visible", ACMVisibility.VISIBLE.GetSMACMStatus().Description);
            // The three delete configurations likewise map to 0 to 2 in the listed order.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { ACMDeleteConfig.NOTDELETEABLE, ACMDeleteConfig.REMOVEFROMOWNER, ACMDeleteConfig.DELETEABLE }.Select(v => v.GetSMACMDeleteConfig().Value));
        }
    }
}
