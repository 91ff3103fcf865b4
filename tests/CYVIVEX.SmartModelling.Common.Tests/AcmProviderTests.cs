/*
 * Tests of the access-control jobs of the provider that CommonAccess returns for a kernel
 * environment: applications, contexts, scoped meta classes, scoped queries and their items, and
 * scoped instances. xUnit builds a new instance of this class for each test, so each test gets its
 * own environment and a fixture of a classification, classes Site (Location) and Pump (Power,
 * Maker), instances North and P1, and a query Pumps with one item per Pump property. Each test
 * builds models through the factory, persists them, checks that FindCYVIVEXObject gives the same
 * UID, loads them back, changes and re-persists them, and where it applies marks them Deleted and
 * checks they are no longer found. The helpers persist the meta model and content at once but
 * return contexts and scopes unpersisted, so each test chooses when those are written.
 */
using System;
using System.Linq;
using CYVIVEX.Content.ACM;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common;
using CYVIVEX.SmartModelling.Common.Factory;
using CYVIVEX.SmartModelling.Common.Interfaces;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.SmartModelling.Common.Models.Enum;
using Xunit;
using KernelVisibility = CYVIVEX.Content.ACM.ACMVisibility;
using SMVisibility = CYVIVEX.SmartModelling.Common.Models.Enum.ACMVisibility;

namespace CYVIVEX.SmartModelling.Common.Tests
{
    /// <summary>
    /// Kernel jobs of the access-control model (applications, contexts, scopes, scoped queries and instances)
    /// through CommonAccess's provider on the kernel stand-in. The meta model, content and query they refer to
    /// are persisted first through the same provider.
    /// </summary>
    public class AcmProviderTests
    {
        /// <summary>
        /// Shared by all tests; only creates models and holds no environment.
        /// </summary>
        private static readonly ISmartModelFactory F = CommonAccess.SmartModelFactory;
        /// <summary>
        /// A new environment per test instance, so nothing persisted by one test is visible to
        /// another.
        /// </summary>
        private readonly CYVIVEXEnvironment env = new CYVIVEXEnvironment("English", "German");
        private readonly ISmartModelProvider provider;
        private readonly SMMetaClass site;
        private readonly SMMetaClass pump;
        private readonly SMClassification rotating;
        private readonly SMInstance north;
        private readonly SMInstance pump1;
        private readonly SMQuery pumps;

        /// <summary>
        /// Order matters: the provider comes first, classes are persisted before their instances,
        /// and the query is built on the persisted Pump class.
        /// </summary>
        public AcmProviderTests()
        {
            provider = CommonAccess.SmartModelProvider(env);
            rotating = F.CreateClassificationSmartModel(Guid.NewGuid(), "Plant", "Rotating", null);
            Persist(rotating);
            site = MetaClass("Site", Property("Location"));
            pump = MetaClass("Pump", Property("Power"), Property("Maker"));
            north = Instance(site, "North");
            pump1 = Instance(pump, "P1");
            pumps = F.CreateQuerySmartModel(Guid.NewGuid(), "Plant", "Pumps", null, pump);
            // The names equal Pump's two properties, in this order; ScopedQuery relies on it,
            // since its status at index 0 goes to Power and index 1 to Maker.
            foreach (var name in new[] { "Power", "Maker" })
            {
                // Each item is persisted on its own before it joins the query, and the query
                // itself is persisted only once both items are in its list.
                var item = F.CreateQueryItemSmartModel(Guid.NewGuid(), "Plant", name, null, "=", true, null, null, pumps);
                Persist(item);
                pumps.QueryItems.Add(item);
            }
            Persist(pumps);
        }

        #region helpers

        /// <summary>
        /// Fails the test right at the call when the provider returns no UID. Deletions call
        /// provider.Persist directly and skip this check.
        /// </summary>
        private Guid Persist(SMObject model)
        {
            Guid? uid = provider.Persist(model);
            Assert.NotNull(uid);
            return uid.Value;
        }

        /// <summary>
        /// The passed model serves only as the descriptor of what to load; the result is cast back
        /// to the same model type.
        /// </summary>
        private T Load<T>(T descriptor) where T : SMObject
        {
            var loaded = (T)provider.Load(descriptor);
            Assert.NotNull(loaded);
            return loaded;
        }

        /// <summary>
        /// Properties are added before the class is persisted, so the single Persist writes the
        /// class together with them.
        /// </summary>
        private SMMetaClass MetaClass(string name, params SMMetaProperty[] properties)
        {
            var mc = F.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", name, null);
            foreach (var p in properties)
            {
                mc.AddCopyOfMetaProperty(p);
            }
            Persist(mc);
            return mc;
        }

        /// <summary>
        /// Properties are Value properties unless a type is given, as for the PumpRef reference
        /// property.
        /// </summary>
        private static SMMetaProperty Property(string name, PropertyTypes type = PropertyTypes.Value)
        {
            return F.CreateMetaPropertySmartModel(Guid.NewGuid(), "Plant", name, null, type);
        }

        /// <summary>
        /// The instance is built with properties taken from its class and persisted at once.
        /// </summary>
        private SMInstance Instance(SMMetaClass mc, string name)
        {
            var instance = F.CreateInstanceSmartModelWithProperties(Guid.NewGuid(), name, null, mc);
            Persist(instance);
            return instance;
        }

        /// <summary>
        /// Not persisted here. The view name is derived from the name, so "Operations" gives
        /// "OperationsView", which the context test reads back.
        /// </summary>
        private SMContext Context(string name)
        {
            var ctx = F.CreateContextSmartModel(Guid.NewGuid(), "Plant", name, name + " context");
            ctx.ViewName = name + "View";
            return ctx;
        }

        /// <summary>
        /// The context is set before the scoped properties are filled from the class, so a Pump
        /// scope holds one scoped property each for Power and Maker. The scope is returned
        /// unpersisted.
        /// </summary>
        private SMScopedMetaClass Scope(SMMetaClass mc, SMContext ctx)
        {
            var scope = F.CreateScopedMetaClassSmartModel(mc);
            scope.Context = ctx;
            scope.FillInScopedMetaPropertiesFromMetaClass();
            return scope;
        }

        /// <summary>
        /// Status i goes to scoped item i, with Priority i + 1 and OrderID 10 * (i + 1). For two
        /// statuses Power gets 1 and 10 and Maker gets 2 and 20. With no statuses the items keep
        /// their defaults, and more than two statuses would make ElementAt throw.
        /// </summary>
        private SMScopedQuery ScopedQuery(params SMVisibility[] statuses)
        {
            var scope = F.CreateScopedQuerySmartModel(pumps);
            scope.FillInScopedQueryItemsFromQuery();
            for (int i = 0; i < statuses.Length; i++)
            {
                var item = scope.ScopedQueryItems.ElementAt(i);
                item.ACMStatus = statuses[i].GetSMACMStatus();
                item.Priority = i + 1;
                item.OrderID = 10 * (i + 1);
            }
            return scope;
        }

        #endregion

        /// <summary>
        /// Persisting the changed contexts list replaces Sales with Service. After Deleted is set,
        /// the next persist removes the application, so it is no longer found.
        /// </summary>
        [Fact]
        public void ApplicationPersistsFindsLoadsUpdatesAndDeletesItsContexts()
        {
            var sales = Context("Sales");
            var service = Context("Service");
            Persist(sales);
            Persist(service);
            var app = F.CreateApplicationSmartModel(Guid.NewGuid(), "Plant", "Plant app", null);
            app.Contexts.Add(sales);

            Guid uid = Persist(app);
            Assert.Equal(uid, provider.FindCYVIVEXObject(app).UID);
            var loaded = Load(app);
            Assert.Equal(new[] { "Sales" }, loaded.Contexts.Select(c => c.Name));

            loaded.Contexts.Clear();
            loaded.Contexts.Add(service);
            Persist(loaded);
            Assert.Equal(new[] { "Service" }, Load(app).Contexts.Select(c => c.Name));

            loaded.Deleted = true;
            provider.Persist(loaded);
            Assert.Null(provider.FindCYVIVEXObject(app));
        }

        /// <summary>
        /// Covers every list of a context: scopes, root scopes, root and infrastructure objects,
        /// root and infra queries, and connections through a relation and through a reference.
        /// </summary>
        [Fact]
        public void ContextPersistsFindsLoadsAndUpdatesItsView()
        {
            // Motor's only property, PumpRef, is the reference that the second connection goes by.
            var motor = MetaClass("Motor", Property("PumpRef", PropertyTypes.Reference));
            var sitePumps = F.CreateRelationSmartModel(Guid.NewGuid(), "Plant", "SitePumps", null, site, pump);
            Persist(sitePumps);
            var ctx = Context("Operations");
            var siteScope = Scope(site, ctx);
            var pumpScope = Scope(pump, ctx);
            var pumpsScope = ScopedQuery();
            pumpsScope.Context = ctx;
            Persist(siteScope);
            Persist(pumpScope);
            Persist(pumpsScope);
            ctx.AllScopes.Add(siteScope);
            ctx.AllScopes.Add(pumpScope);
            ctx.AllScopes.Add(pumpsScope);
            ctx.RootScopes.Add(siteScope);
            ctx.RootObjects.Add(F.CreateScopedInstanceSmartModel(north, siteScope));
            ctx.InfrastructureObjects.Add(F.CreateScopedInstanceSmartModel(pump1, pumpScope));
            ctx.RootQueries.Add(pumps);
            ctx.InfraQueries.Add(pumps);
            var byRelation = F.CreateScopedConnectionSmartModel(Guid.NewGuid(), "Plant", "Pumps", null, site, pump, ctx, sitePumps);
            byRelation.UsesRelation = true;
            ctx.AllConnections.Add(byRelation);
            // MetaProperties.First() is PumpRef, Motor's only property, so this connection goes by
            // reference and leaves UsesRelation unset.
            ctx.AllConnections.Add(F.CreateScopedConnectionSmartModel(Guid.NewGuid(), "Plant", "Motors", null, pump, motor, ctx, motor.MetaProperties.First().MetaProperty));
            ctx.AreDirectDependenciesSpecified = true;

            Guid uid = Persist(ctx);
            Assert.Equal(uid, provider.FindCYVIVEXObject(ctx).UID);
            var loaded = Load(ctx);

            Assert.Equal("OperationsView", loaded.ViewName);
            Assert.Equal(new[] { "Pump", "Pumps", "Site" }, loaded.AllScopes.Select(s => s.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Site" }, loaded.RootScopes.Select(s => s.Name));
            Assert.Contains(loaded.RootObjects, o => o.Name == "North" && o.MetaClassScope.Name == "Site");
            Assert.Equal(new[] { "P1" }, loaded.InfrastructureObjects.Select(o => o.Name));
            Assert.Equal(new[] { "Pumps" }, loaded.RootQueries.Select(q => q.Name));
            Assert.Equal(new[] { "Pumps" }, loaded.InfraQueries.Select(q => q.Name));
            var relation = loaded.AllConnections.Single(c => c.UsesRelation);
            // The relation connection keeps its parent, child and relation: Site, Pump and
            // SitePumps.
            Assert.Equal(new[] { "Site", "Pump", "SitePumps" }, new[] { relation.Parent.Name, relation.Child.Name, relation.SMObject.Name });
            var reference = loaded.AllConnections.Single(c => !c.UsesRelation);
            Assert.Equal(new[] { "Pump", "Motor", "PumpRef" }, new[] { reference.Parent.Name, reference.Child.Name, reference.SMObject.Name });

            // Removing items from the loaded lists and persisting again must remove them in the
            // kernel view, as the updated load checks.
            loaded.AllScopes.Remove(loaded.AllScopes.First(s => s.Name == "Pumps"));
            loaded.InfraQueries.Clear();
            loaded.AllConnections.Remove(reference);
            Persist(loaded);
            var updated = Load(ctx);
            Assert.Equal(new[] { "Pump", "Site" }, updated.AllScopes.Select(s => s.Name).OrderBy(n => n));
            Assert.Empty(updated.InfraQueries);
            Assert.Equal(new[] { "Pumps" }, updated.AllConnections.Select(c => c.Name));

            // a connection without a name is found again on the next persist
            var unnamed = F.CreateScopedConnectionSmartModel(Guid.NewGuid(), "Plant", null, null, pump, motor, ctx);
            unnamed.UsesRelation = true;
            loaded.AllConnections.Add(unnamed);
            Persist(loaded);
            Persist(loaded);
            // Two means the remaining Pumps connection plus the unnamed one; had the second
            // persist added it again, the count would be three.
            Assert.Equal(2, Load(ctx).AllConnections.Count);
        }

        /// <summary>
        /// Covers creation rights, delete configuration, classifications and per-property ACM
        /// values of one scope, then their removal.
        /// </summary>
        [Fact]
        public void ScopedMetaClassPersistsFindsLoadsUpdatesAndDeletesPropertiesRightsAndClassifications()
        {
            var scope = Scope(pump, Context("Operations"));
            scope.CreationAllowed = true;
            scope.DeleteConfig = new SMACMDeleteConfig("Remove from owner", (int)ACMDeleteConfiguration.RemoveFromOwner);
            scope.AddClassification(rotating);
            var power = scope.ScopedProperties.Single(p => p.Name == "Power");
            power.ACMStatus = SMVisibility.WRITABLE.GetSMACMStatus();
            power.Priority = 3;
            power.OrderID = 7;
            scope.ScopedProperties.Single(p => p.Name == "Maker").ACMStatus = SMVisibility.VISIBLE.GetSMACMStatus();

            Guid uid = Persist(scope);
            // The scoped property is persisted after its scope; its status, priority and order are
            // read back through its own Load.
            Persist(power);
            Assert.Equal(uid, provider.FindCYVIVEXObject(scope).UID);
            Assert.NotNull(provider.FindCYVIVEXObject(power));
            var loaded = Load(scope);

            Assert.Equal("Pump", loaded.TargetMetaClass.Name);
            Assert.True(loaded.CreationAllowed);
            Assert.Equal((int)ACMDeleteConfiguration.RemoveFromOwner, loaded.DeleteConfig.Value);
            Assert.Equal(new[] { "Rotating" }, loaded.ScopedClassifications.Select(c => c.Name));
            Assert.Equal(new[] { "Maker", "Power" }, loaded.ScopedProperties.Select(p => p.SMObject.Name).OrderBy(n => n));
            var loadedPower = Load(power);
            // WRITABLE, set through GetSMACMStatus, loads back as READWRITE, along with priority 3
            // and order 7.
            Assert.Equal(new object[] { SMACMStatus.READWRITE, 3, 7 }, new object[] { loadedPower.ACMStatus, loadedPower.Priority, loadedPower.OrderID });

            loaded.CreationAllowed = false;
            loaded.DeleteConfig = new SMACMDeleteConfig("Deleteable", (int)ACMDeleteConfiguration.Allowed);
            loaded.ScopedClassifications.Clear();
            loaded.ScopedProperties.Remove(loaded.ScopedProperties.Single(p => p.SMObject.Name == "Maker"));
            Persist(loaded);
            var updated = Load(scope);
            Assert.False(updated.CreationAllowed);
            Assert.Equal((int)ACMDeleteConfiguration.Allowed, updated.DeleteConfig.Value);
            Assert.Empty(updated.ScopedClassifications);
            Assert.Equal(new[] { "Power" }, updated.ScopedProperties.Select(p => p.SMObject.Name));

            // The property is deleted before its scope, and each is checked as gone right after
            // its own persist.
            loadedPower.Deleted = true;
            provider.Persist(loadedPower);
            Assert.Null(provider.FindCYVIVEXObject(power));
            loaded.Deleted = true;
            provider.Persist(loaded);
            Assert.Null(provider.FindCYVIVEXObject(scope));
        }

        [Fact]
        public void ScopedQueryPersistsFindsLoadsUpdatesAndDeletesItsItems()
        {
            // Power gets WRITABLE with priority 1 and order 10; Maker gets VISIBLE with priority 2
            // and order 20.
            var scope = ScopedQuery(SMVisibility.WRITABLE, SMVisibility.VISIBLE);

            Guid uid = Persist(scope);
            foreach (var item in scope.ScopedQueryItems)
            {
                Persist(item);
                Assert.NotNull(provider.FindCYVIVEXObject(item));
            }
            Assert.Equal(uid, provider.FindCYVIVEXObject(scope).UID);
            var loaded = Load(scope);

            Assert.Equal("Pump", loaded.TargetMetaClass.Name);
            var power = loaded.ScopedQueryItems.Single(i => i.SMObject.Name == "Power");
            Assert.Equal(new object[] { SMACMStatus.READWRITE, 1, 10 }, new object[] { power.ACMStatus, power.Priority, power.OrderID });
            var maker = loaded.ScopedQueryItems.Single(i => i.SMObject.Name == "Maker");
            // VISIBLE loads back as READONLY.
            Assert.Equal(new object[] { SMACMStatus.READONLY, 2, 20 }, new object[] { maker.ACMStatus, maker.Priority, maker.OrderID });

            loaded.ScopedQueryItems.Remove(maker);
            Persist(loaded);
            // After Maker is removed and the query persisted again, only Power is loaded.
            Assert.Equal(new[] { "Power" }, Load(scope).ScopedQueryItems.Select(i => i.SMObject.Name));

            power.Deleted = true;
            provider.Persist(power);
            Assert.Null(provider.FindCYVIVEXObject(power));
            loaded.Deleted = true;
            provider.Persist(loaded);
            Assert.Null(provider.FindCYVIVEXObject(scope));
        }

        /// <summary>
        /// The scoped instance places P1 under North following the context's Site to Pump
        /// connection.
        /// </summary>
        [Fact]
        public void ScopedInstanceIsPlacedUnderItsParentInTheContextsView()
        {
            var ctx = Context("Operations");
            var siteScope = Scope(site, ctx);
            var pumpScope = Scope(pump, ctx);
            Persist(siteScope);
            Persist(pumpScope);
            ctx.AllScopes.Add(siteScope);
            ctx.AllScopes.Add(pumpScope);
            ctx.AllConnections.Add(F.CreateScopedConnectionSmartModel(Guid.NewGuid(), "Plant", "Pumps", null, site, pump, ctx));
            ctx.AreDirectDependenciesSpecified = true;
            Persist(ctx);
            var placed = F.CreateScopedInstanceSmartModel(north, siteScope);
            placed.Children.Add(F.CreateScopedInstanceSmartModel(pump1, pumpScope));
            placed.AreDirectDependenciesSpecified = true;

            Persist(placed);
            // The scoped instance is found as North's own kernel object, so its UID is North's
            // UBIKID.
            Assert.Equal(north.UBIKID, provider.FindCYVIVEXObject(placed).UID);
            var loaded = Load(placed);

            Assert.Equal("North", loaded.SMObject.Name);
            var child = loaded.Children.Single();
            Assert.Equal(new[] { "P1", "Pump" }, new[] { child.Name, child.MetaClassScope.Name });

            loaded.Children.Clear();
            Persist(loaded);
            Assert.Empty(Load(placed).Children);

            loaded.Deleted = true;
            provider.Persist(loaded);
            // Deleting a scoped instance does not remove the instance itself; North is still
            // found.
            Assert.NotNull(provider.FindCYVIVEXObject(placed));
        }

        /// <summary>
        /// WRITABLE is written as a Client lock and visible, VISIBLE as no lock and visible, HIDDEN
        /// as no lock and not visible. On load each reads back as the status's integer value.
        /// </summary>
        [Theory]
        [InlineData(SMVisibility.WRITABLE, LockStatus.Client, true)]
        [InlineData(SMVisibility.VISIBLE, LockStatus.NONE, true)]
        [InlineData(SMVisibility.HIDDEN, LockStatus.NONE, false)]
        public void AcmStatusIsWrittenAsLockAndVisibilityAndReadBackAsPersisted(SMVisibility status, LockStatus locked, bool visible)
        {
            var scope = Scope(pump, Context("Operations"));
            var power = scope.ScopedProperties.Single(p => p.Name == "Power");
            power.ACMStatus = status.GetSMACMStatus();
            Persist(scope);
            Persist(power);
            var query = ScopedQuery(status);
            var item = query.ScopedQueryItems.Single(i => i.Name == "Power");
            Persist(query);
            Persist(item);

            // The scoped property and the scoped query item must carry the same lock status and
            // visibility for the same status.
            foreach (var model in new SMObject[] { power, item })
            {
                object lockStatus, visibility;
                provider.FindCYVIVEXObject(model).TryGetValue(SystemStrings.LOCK_STATUS, out lockStatus);
                provider.FindCYVIVEXObject(model).TryGetValue(SystemStrings.ACM_VISIBILITY, out visibility);
                Assert.Equal(locked, (LockStatus)lockStatus);
                Assert.Equal(visible, KernelVisibility.Visible.Equals(visibility));
            }
            Assert.Equal((int)status, Load(power).ACMStatus.Value);
            Assert.Equal((int)status, Load(scope).ScopedProperties.Single().ACMStatus.Value);
            Assert.Equal((int)status, Load(item).ACMStatus.Value);
            Assert.Equal((int)status, Load(query).ScopedQueryItems.Single(i => i.SMObject.Name == "Power").ACMStatus.Value);
        }

        /// <summary>
        /// Two scopes of Pump in different contexts are persisted side by side, and loading must
        /// not mix their settings.
        /// </summary>
        [Fact]
        public void ScopesOfOneClassInTwoContextsKeepTheirOwnRightsDeleteConfigurationAndProperties()
        {
            var operations = Scope(pump, Context("Operations"));
            operations.Name = "Operations pumps";
            operations.CreationAllowed = true;
            // A null delete configuration loads back as NotAllowed, as the assertion below checks.
            operations.DeleteConfig = null;
            var service = Scope(pump, Context("Service"));
            service.Name = "Service pumps";
            service.DeleteConfig = new SMACMDeleteConfig("Deleteable", (int)ACMDeleteConfiguration.Allowed);
            foreach (var scope in new[] { operations, service })
            {
                var power = scope.ScopedProperties.Single(p => p.Name == "Power");
                power.ACMStatus = SMVisibility.VISIBLE.GetSMACMStatus();
                power.Priority = scope == operations ? 1 : 2;
                Persist(scope);
                Persist(power);
            }

            var loadedOperations = Load(operations);
            var loadedService = Load(service);

            Assert.Equal(new[] { true, false }, new[] { loadedOperations.CreationAllowed, loadedService.CreationAllowed });
            Assert.Equal(new[] { (int)ACMDeleteConfiguration.NotAllowed, (int)ACMDeleteConfiguration.Allowed }, new[] { loadedOperations.DeleteConfig.Value, loadedService.DeleteConfig.Value });
            Assert.Equal(new[] { 1, 2 }, new[] { loadedOperations.ScopedProperties.Single().Priority, loadedService.ScopedProperties.Single().Priority });
            // a descriptor of the scoped property that knows its scope by UID only
            var descriptor = F.CreateScopedMetaPropertySmartModel(loadedService.ScopedProperties.Single().SMObject, F.CreateScopedMetaClassSmartModel(pump));
            descriptor.MetaClassScope.UBIKID = service.UBIKID;
            Assert.Equal(2, Load(descriptor).Priority);
        }
    }
}
