/*
 * Round trips content through the provider: each test persists instances, queries or relation
 * instances, finds them with FindCYVIVEXObject, reloads them with Load, changes and persists them
 * again, and finally persists them with Deleted set. The constructor first builds and persists a
 * small meta model: a colour list with one item, Site and Pump classes, four meta properties of
 * value, stream, selective and reference kind linked to Pump, and a Pump-to-Site relation. Several
 * tests rely on the provider finding an existing object by UID first and by name second, so a new
 * UID with a known name updates instead of creating. The helpers create and persist content, pick
 * a property by name and list the kernel instances of a class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common;
using CYVIVEX.SmartModelling.Common.Factory;
using CYVIVEX.SmartModelling.Common.Interfaces;
using CYVIVEX.SmartModelling.Common.Models;
using Xunit;

namespace CYVIVEX.SmartModelling.Common.Tests
{
    /// <summary>
    /// Content jobs through the provider CommonAccess hands out: instances with their property values,
    /// queries with their items and relation instances, on a meta model persisted first through the same provider.
    /// </summary>
    public class ContentProviderTests
    {
        private readonly ISmartModelFactory factory = CommonAccess.SmartModelFactory;
        /// <summary>
        /// The provider and the meta model are built anew for every test, because xUnit runs the
        /// constructor once per test.
        /// </summary>
        private readonly ISmartModelProvider provider = CommonAccess.SmartModelProvider(new CYVIVEXEnvironment("English", "German"));
        /// <summary>
        /// Kept as fields because tests need them later: blue to set a selected value, site and
        /// pump as instance classes, pumpAtSite for relation instances.
        /// </summary>
        private readonly SMSelectiveItem blue;
        private readonly SMMetaClass site;
        private readonly SMMetaClass pump;
        private readonly SMRelation pumpAtSite;

        public ContentProviderTests()
        {
            var colours = factory.CreateSelectiveListSmartModel(Guid.NewGuid(), "Plant", "Colours", null, PropertyTypes.Value);
            blue = factory.CreateSelectiveItemSmartModel(Guid.NewGuid(), "Plant", "Blue", null, "B", colours);
            colours.SelectiveItems.Add(blue);
            site = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Site", null);
            pump = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", null);
            var label = factory.CreateMetaPropertySmartModel(Guid.NewGuid(), "Plant", "Label", null, PropertyTypes.Value);
            var photo = factory.CreateMetaPropertySmartModel(Guid.NewGuid(), "Plant", "Photo", null, PropertyTypes.Strm);
            var colour = factory.CreateMetaPropertySmartModel(Guid.NewGuid(), "Plant", "Colour", null, PropertyTypes.Value);
            colour.SelectiveList = colours;
            var location = factory.CreateMetaPropertySmartModel(Guid.NewGuid(), "Plant", "Location", null, PropertyTypes.Reference);
            // The reference property names Site by both UID and name.
            location.ReferenceUID = site.UBIKID;
            location.ReferenceName = site.Name;
            foreach (var metaProperty in new[] { label, photo, colour, location })
            {
                pump.MetaProperties.Add(factory.CreateMetaClass2MetaPropertySmartModel(Guid.NewGuid(), pump, metaProperty));
            }
            pumpAtSite = factory.CreateRelationSmartModel(Guid.NewGuid(), "Plant", "PumpAtSite", null, pump, site);
            // Each model is persisted after the ones it depends on: the list before its item,
            // classes and properties before the class that links them, and the relation after both
            // its ends.
            foreach (SMObject model in new SMObject[] { colours, blue, site, label, photo, colour, location, pump, pumpAtSite })
            {
                // A null id would mean the model was not stored, so the constructor fails before
                // any test body runs.
                Assert.NotNull(provider.Persist(model));
            }
        }

        [Fact]
        public void InstanceRoundTripKeepsItsValuesThenUpdatesAndDeletesTheSameObject()
        {
            var berlin = Persisted(site, "Berlin");
            var uid = Guid.NewGuid();
            var p1 = factory.CreateInstanceSmartModelWithProperties(uid, "P-1", null, pump);
            Property(p1, "Label").PropertyValue = "main";
            // IndexValues are set as a whole list, and the reload below expects the same two
            // values in the same order.
            Property(p1, "Label").IndexValues = new List<object> { "a", "b" };
            Property(p1, "Photo").PropertyValue = new byte[] { 1, 2, 3 };
            Property(p1, "Colour").SelectedValue = blue;
            // The reference property holds the Berlin instance itself; after Load it is a
            // different object, so it is compared by UBIKID.
            Property(p1, "Location").PropertyValue = berlin;

            Guid? created = provider.Persist(p1);

            // Persist is expected to put the returned id into UBIKID and keep the factory's uid in
            // PreviousUBIKID.
            Assert.Equal(created, p1.UBIKID);
            Assert.Equal(uid, p1.PreviousUBIKID);
            Assert.Equal(created, provider.FindCYVIVEXObject(p1).UID);
            var loaded = (SMInstance)provider.Load(p1);
            Assert.Equal("main", Property(loaded, "Label").PropertyValue);
            Assert.Equal(new List<object> { "a", "b" }, Property(loaded, "Label").IndexValues);
            Assert.Equal(new byte[] { 1, 2, 3 }, Property(loaded, "Photo").PropertyValue);
            Assert.Equal("Blue", Property(loaded, "Colour").SelectedValue.Name);
            Assert.Equal(berlin.UBIKID, ((SMInstance)Property(loaded, "Location").PropertyValue).UBIKID);

            Property(loaded, "Label").PropertyValue = "changed";
            // Persisting the loaded copy must update rather than create: it returns the same id,
            // and Single below confirms the class still has one instance.
            Assert.Equal(created, provider.Persist(loaded));
            Assert.Equal("changed", Property((SMInstance)provider.Load(p1), "Label").PropertyValue);
            Assert.Single(Instances(pump));

            // Deletion also goes through Persist, driven by the Deleted flag; afterwards the
            // lookup returns null.
            loaded.Deleted = true;
            provider.Persist(loaded);
            Assert.Null(provider.FindCYVIVEXObject(p1));
        }

        [Fact]
        public void QueryRoundTripKeepsBothItemsThenUpdatesAndDeletesTheSameObject()
        {
            var query = PersistedQuery();

            Assert.Equal(query.UBIKID, provider.FindCYVIVEXObject(query).UID);
            var loaded = (SMQuery)provider.Load(query);
            Assert.Equal("Pump", loaded.FilterClass.Name);
            // Each item is flattened to name, operator, filter value, link and order, then sorted
            // so item order does not matter; Colour was created with link true and shows AND,
            // Label with false and shows OR.
            Assert.Equal(new[] { "Colour = B AND 1", "Label <> spare OR 2" },
                loaded.QueryItems.Select(i => i.Name + " " + i.Operator + " " + i.FilterValue + " " + i.Link + " " + i.OrderID).OrderBy(s => s));

            var colourItem = loaded.QueryItems.First(i => i.Name == "Colour");
            colourItem.FilterValue = "R";
            loaded.Description = "Red pumps";
            // The changed item is persisted on its own and keeps its UBIKID, and persisting the
            // query afterwards must still leave exactly two items.
            Assert.Equal(colourItem.UBIKID, provider.Persist(colourItem));
            Assert.Equal(query.UBIKID, provider.Persist(loaded));
            var reloaded = (SMQuery)provider.Load(query);
            Assert.Equal("Red pumps", reloaded.Description);
            Assert.Equal(2, reloaded.QueryItems.Count);
            Assert.Equal("R", reloaded.QueryItems.First(i => i.Name == "Colour").FilterValue);

            loaded.Deleted = true;
            provider.Persist(loaded);
            Assert.Null(provider.FindCYVIVEXObject(query));
        }

        [Fact]
        public void RelationInstanceRoundTripThenUpdatesAndDeletesTheSameObject()
        {
            var p1 = Persisted(pump, "P-1");
            var berlin = Persisted(site, "Berlin");
            var link = factory.CreateRelationInstanceSmartModel(p1, berlin, pumpAtSite);

            Guid? created = provider.Persist(link);

            Assert.NotNull(created);
            Assert.Equal(created, provider.FindCYVIVEXObject(link).UID);
            var loaded = (SMRelationInstance)provider.Load(link);
            // Load returns new objects for the ends and the relation, so they are compared by
            // UBIKID.
            Assert.Equal(p1.UBIKID, loaded.LeftInstance.UBIKID);
            Assert.Equal(berlin.UBIKID, loaded.RightInstance.UBIKID);
            Assert.Equal(pumpAtSite.UBIKID, loaded.Relation.UBIKID);

            loaded.Description = "main site";
            Assert.Equal(created, provider.Persist(loaded));
            Assert.Equal("main site", provider.Load(link).Description);

            loaded.Deleted = true;
            provider.Persist(loaded);
            Assert.Null(provider.FindCYVIVEXObject(link));
        }

        [Fact]
        public void FindTakesTheUidBeforeTheName()
        {
            var p1 = Persisted(pump, "P-1");
            var p2 = Persisted(pump, "P-2");

            // Carries P-1's UID but P-2's name; resolving to P-1 shows the UID wins when both
            // could match.
            var byUid = factory.CreateInstanceSmartModelWithoutProperties(p1.UBIKID, "Plant", "P-2", null, pump);
            // A fresh UID matches nothing, so the lookup falls back to the name and finds P-2.
            var byName = factory.CreateInstanceSmartModelWithoutProperties(Guid.NewGuid(), "Plant", "P-2", null, pump);
            // Neither the UID nor the name P-3 matches, so the lookup returns null.
            var unknown = factory.CreateInstanceSmartModelWithoutProperties(Guid.NewGuid(), "Plant", "P-3", null, pump);

            Assert.Equal(p1.UBIKID, provider.FindCYVIVEXObject(byUid).UID);
            Assert.Equal(p2.UBIKID, provider.FindCYVIVEXObject(byName).UID);
            Assert.Null(provider.FindCYVIVEXObject(unknown));
        }

        [Fact]
        public void PersistUpdatesWhatItFindsByNameAndCreatesWhatItDoesNotFind()
        {
            var p1 = Persisted(pump, "P-1");
            // This item belongs to no query and is persisted on its own.
            var item = factory.CreateQueryItemSmartModel(Guid.NewGuid(), "Plant", "Label", null, "=", true, "x", 1);
            provider.Persist(item);

            // A fresh UID with the stored name P-1, so Persist is expected to update P-1 and
            // return its UBIKID.
            var sameName = factory.CreateInstanceSmartModelWithProperties(Guid.NewGuid(), "P-1", null, pump);
            Property(sameName, "Label").PropertyValue = "updated";
            var newUid = Guid.NewGuid();
            var newName = factory.CreateInstanceSmartModelWithProperties(newUid, "P-2", null, pump);
            var sameItemName = factory.CreateQueryItemSmartModel(Guid.NewGuid(), "Plant", "Label", null, "<>", true, "x", 1);

            Assert.Equal(p1.UBIKID, provider.Persist(sameName));
            // Nothing matches P-2, so a new instance is created and the given uid comes back.
            Assert.Equal(newUid, provider.Persist(newName));
            Assert.Equal(item.UBIKID, provider.Persist(sameItemName));
            // Two instances: P-1 updated in place and P-2 added.
            Assert.Equal(2, Instances(pump).Count);
            Assert.Equal("updated", Property((SMInstance)provider.Load(p1), "Label").PropertyValue);
            // The item found by name takes over the new operator.
            Assert.Equal("<>", ((SMQueryItem)provider.Load(item)).Operator);
        }

        [Fact]
        public void DeleteRemovesOnlyTheObjectItFinds()
        {
            var p1 = Persisted(pump, "P-1");
            var p2 = Persisted(pump, "P-2");
            var query = PersistedQuery();

            // Found only by its name, since the UID is new; a persist with Deleted set is expected
            // to return null.
            var p1ByName = factory.CreateInstanceSmartModelWithoutProperties(Guid.NewGuid(), "Plant", "P-1", null, pump);
            p1ByName.Deleted = true;
            var labelItem = query.QueryItems.First(i => i.Name == "Label");
            labelItem.Deleted = true;

            Assert.Null(provider.Persist(p1ByName));
            // Deleting one item of the query must leave the other, checked by the Single below.
            provider.Persist(labelItem);

            Assert.Null(provider.FindCYVIVEXObject(p1));
            Assert.Equal(p2.UBIKID, provider.FindCYVIVEXObject(p2).UID);
            Assert.Equal("Colour", ((SMQuery)provider.Load(query)).QueryItems.Single().Name);
        }

        /// <summary>
        /// The return value of Persist is not needed here because Persist updates the instance's
        /// UBIKID itself.
        /// </summary>
        private SMInstance Persisted(SMMetaClass metaClass, string name)
        {
            var instance = factory.CreateInstanceSmartModelWithProperties(Guid.NewGuid(), name, null, metaClass);
            provider.Persist(instance);
            return instance;
        }

        /// <summary>
        /// Items are persisted before the query that holds them; persisting the query must then
        /// return the UBIKID given to the factory.
        /// </summary>
        private SMQuery PersistedQuery()
        {
            var query = factory.CreateQuerySmartModel(Guid.NewGuid(), "Plant", "Blue pumps", null, pump);
            query.QueryItems.Add(factory.CreateQueryItemSmartModel(Guid.NewGuid(), "Plant", "Colour", null, "=", true, "B", 1, query));
            query.QueryItems.Add(factory.CreateQueryItemSmartModel(Guid.NewGuid(), "Plant", "Label", null, "<>", false, "spare", 2, query));
            foreach (var item in query.QueryItems)
            {
                provider.Persist(item);
            }
            Assert.Equal(query.UBIKID, provider.Persist(query));
            return query;
        }

        /// <summary>
        /// First throws if the instance has no property of that name, so a misspelt name fails the
        /// test at once.
        /// </summary>
        private static SMProperty Property(SMInstance instance, string name)
        {
            return instance.Properties.First(p => p.Name == name);
        }

        /// <summary>
        /// Looks up the kernel object for the class, casts it to MetaClass and lists its instances;
        /// this expects the class to have been persisted.
        /// </summary>
        private List<RelationalObject> Instances(SMMetaClass metaClass)
        {
            return ((MetaClass)provider.FindCYVIVEXObject(metaClass)).Instances();
        }
    }
}
