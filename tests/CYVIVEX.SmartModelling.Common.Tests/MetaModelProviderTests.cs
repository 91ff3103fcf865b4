/*
 * Tests the provider that CommonAccess returns for a CYVIVEXEnvironment. Each test builds
 * meta-model smart models with the shared factory, persists them, and reads them back. Most tests
 * go through RoundTrip, which persists a model and then its parts, checks that FindCYVIVEXObject
 * resolves the same UID, and loads through a descriptor that carries only UID and name, so loaded
 * details cannot come from the descriptor. Other tests cover lookup by UID or by name, updates
 * that keep one kernel object, deletion through the Deleted flag, kept class code, and system
 * objects that persists do not change.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common;
using CYVIVEX.SmartModelling.Common.Factory;
using CYVIVEX.SmartModelling.Common.Interfaces;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.Code;
using CYVIVEX.SmartModelling.Common.Models.Enum;
using CYVIVEX.SmartModelling.Common.SmartModels.Models.Proxy;
using Xunit;

namespace CYVIVEX.SmartModelling.Common.Tests
{
    /// <summary>
    /// The kernel jobs of the meta model (persist, find, load, update, delete) through CommonAccess's provider
    /// on the kernel stand-in, with models built by CommonAccess's factory.
    /// </summary>
    public class MetaModelProviderTests
    {
        /// <summary>
        /// Static so the static builder helpers can use it; only the environment and provider are
        /// per test instance.
        /// </summary>
        private static readonly ISmartModelFactory F = CommonAccess.SmartModelFactory;
        /// <summary>
        /// An instance field, so each test gets its own environment because xUnit constructs the
        /// class per test. The German language backs the DescriptionsByLanguage round trip.
        /// </summary>
        private readonly CYVIVEXEnvironment env = new CYVIVEXEnvironment("English", "German");
        private readonly ISmartModelProvider provider;

        public MetaModelProviderTests()
        {
            // The provider is bound to env, which the tests also query directly
            // (GetSystemMetaClass, CYVIVEXDataFactory) to see what the provider wrote.
            provider = CommonAccess.SmartModelProvider(env);
        }

        private static SMMetaClass MetaClass(string name, SMMetaClass parent = null)
        {
            // Each call gives a fresh UID and a description of name plus " class", e.g. "Pump
            // class", which RoundTrip compares after loading.
            return F.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", name, name + " class", parent);
        }

        private static SMMetaClass MetaClassDescriptor(Guid uid, string name)
        {
            // Builds a load key with only UID and name; the second argument and description are
            // null, so anything else on the loaded model must come from the kernel.
            return F.CreateMetaClassSmartModel(uid, null, name, null);
        }

        private static SMClassification Classification(string name, SMClassification parent = null)
        {
            // Fresh UID and a description such as "Rotating classification"; Attach also accepts
            // the result, so it is used as a meta class.
            return F.CreateClassificationSmartModel(Guid.NewGuid(), "Plant", name, name + " classification", parent);
        }

        private static SMMetaProperty MetaProperty(string name, PropertyTypes type = PropertyTypes.Value)
        {
            return F.CreateMetaPropertySmartModel(Guid.NewGuid(), "Plant", name, name + " property", type);
        }

        /// <summary>
        /// The link is only added to the class's list and is not persisted on its own, so the meta
        /// property reaches the kernel with its class.
        /// </summary>
        private static void Attach(SMMetaClass mc, SMMetaProperty mp, bool changeLog = false, int order = 0)
        {
            var link = F.CreateMetaClass2MetaPropertySmartModel(Guid.NewGuid(), mc, mp);
            // ChangeLogActive and OrderID live on the link, not on the meta property, and the
            // round-trip tests check them per link.
            link.ChangeLogActive = changeLog;
            link.OrderID = order;
            mc.MetaProperties.Add(link);
        }

        private void PersistAll(params SMObject[] models)
        {
            foreach (SMObject model in models)
            {
                // Persist returns the kernel UID, or null when nothing was written, as with a
                // deleted model.
                Assert.NotNull(provider.Persist(model));
            }
        }

        // persists the model (then its parts), finds its kernel object and loads it by a descriptor of only its UID and name
        private T RoundTrip<T>(T model, Func<Guid, string, T> descriptor, params SMObject[] parts) where T : SMObject
        {
            // The model goes in before its parts, since parts such as selective items, unit items
            // and proxy properties point back to their owner.
            Guid? uid = provider.Persist(model);
            Assert.NotNull(uid);
            PersistAll(parts);
            // FindCYVIVEXObject is given the original model here, while Load below gets only the
            // descriptor.
            Assert.Equal(uid, provider.FindCYVIVEXObject(model)?.UID);
            var loaded = (T)provider.Load(descriptor(uid.Value, model.Name));
            Assert.Equal(uid.Value, loaded.UBIKID);
            Assert.Equal(model.Name, loaded.Name);
            Assert.Equal(model.Description, loaded.Description);
            return loaded;
        }

        [Fact]
        public void MetaClassRoundTripsParentMetaPropertiesClassificationsIconAndDescriptions()
        {
            var rotating = Classification("Rotating");
            // The classification is persisted before the class that refers to it.
            PersistAll(rotating);
            // Equipment is never persisted on its own; it is reached only as Pump's parent.
            var pump = MetaClass("Pump", MetaClass("Equipment"));
            // Flow gets change log on and order 2, Head off and order 1, so a swap of the links'
            // values would fail the checks below.
            Attach(pump, MetaProperty("Flow"), true, 2);
            Attach(pump, MetaProperty("Head"), false, 1);
            pump.Classifications.Add(rotating);
            pump.Icon = new byte[] { 1, 2, 3 };
            pump.DescriptionsByLanguage["German"] = "Eine Pumpe";

            var loaded = RoundTrip(pump, MetaClassDescriptor);

            Assert.Equal("Equipment", loaded.Parent.Name);
            var flow = loaded.MetaProperties.Single(l => l.MetaProperty.Name == "Flow");
            var head = loaded.MetaProperties.Single(l => l.MetaProperty.Name == "Head");
            Assert.Equal((true, 2), (flow.ChangeLogActive, flow.OrderID));
            Assert.Equal((false, 1), (head.ChangeLogActive, head.OrderID));
            Assert.Equal("Rotating", loaded.Classifications.Single().Name);
            Assert.Equal(new byte[] { 1, 2, 3 }, loaded.Icon);
            Assert.Equal("Eine Pumpe", loaded.DescriptionsByLanguage["German"]);
        }

        [Fact]
        public void ClassificationRoundTripsParentDerivatesAndMetaProperties()
        {
            var rotating = Classification("Rotating");
            // Driven is created with Rotating as its parent, and Rotating is persisted before
            // Driven's round trip.
            var driven = Classification("Driven", rotating);
            Attach(rotating, MetaProperty("Speed"), true, 4);
            PersistAll(rotating);

            var loadedDriven = RoundTrip(driven, (uid, name) => F.CreateClassificationSmartModel(uid, null, name, null));
            // Rotating is loaded after Driven was persisted, so its Derivates can list Driven.
            var loaded = (SMClassification)provider.Load(F.CreateClassificationSmartModel(rotating.UBIKID, null, "Rotating", null));

            Assert.Equal("Rotating", loadedDriven.Parent.Name);
            Assert.Equal("Driven", loaded.Derivates.Single().Name);
            var speed = loaded.MetaProperties.Single();
            Assert.Equal(("Speed", true, 4), (speed.MetaProperty.Name, speed.ChangeLogActive, speed.OrderID));
        }

        [Fact]
        public void MetaPropertyRoundTripsItsDetails()
        {
            var sizes = F.CreateSelectiveListSmartModel(Guid.NewGuid(), "Plant", "Sizes", null, PropertyTypes.Value);
            var unit = F.CreateUnitBaseSmartModel(Guid.NewGuid(), "Plant", "Length", null, "m");
            var mm = F.CreateUnitItemSmartModel(Guid.NewGuid(), "Plant", "Millimetre", null, 0.001, 0, "mm", unit);
            // The list, unit base and unit item are persisted before the meta property refers to
            // them.
            PersistAll(sizes, unit, mm);
            var size = MetaProperty("Size", PropertyTypes.ptText);
            size.MultiLanguage = true;
            size.FormatString = "{0:N2}";
            size.StringLen = 40;
            size.SelectiveList = sizes;
            size.UnitItem = mm;
            size.ReferenceUID = Guid.NewGuid();
            size.ReferenceName = "Motor";

            // The descriptor says PropertyTypes.Value while the model was ptText, so the ptText
            // check below shows the type comes from the kernel.
            var loaded = RoundTrip(size, (uid, name) => F.CreateMetaPropertySmartModel(uid, null, name, null, PropertyTypes.Value));

            Assert.Equal(PropertyTypes.ptText, loaded.DataType.CYVIVEXValue);
            // ReadOnly was never set, so it must come back false.
            Assert.False(loaded.ReadOnly);
            Assert.True(loaded.MultiLanguage);
            Assert.Equal(("{0:N2}", 40), (loaded.FormatString, loaded.StringLen));
            Assert.Equal("Sizes", loaded.SelectiveList.Name);
            Assert.Equal(("Millimetre", "Length"), (loaded.UnitItem.Name, loaded.UnitItem.UnitBase.Name));
            Assert.Equal((size.ReferenceUID, "Motor"), (loaded.ReferenceUID, loaded.ReferenceName));
        }

        [Fact]
        public void SelectiveListRoundTripsItsItems()
        {
            var sizes = F.CreateSelectiveListSmartModel(Guid.NewGuid(), "Plant", "Sizes", "Pump sizes", PropertyTypes.Value);
            var small = F.CreateSelectiveItemSmartModel(Guid.NewGuid(), "Plant", "Small", null, "S", sizes);
            var large = F.CreateSelectiveItemSmartModel(Guid.NewGuid(), "Plant", "Large", null, "L", sizes);
            sizes.SelectiveItems.Add(small);
            sizes.SelectiveItems.Add(large);

            var loaded = RoundTrip(sizes, (uid, name) => F.CreateSelectiveListSmartModel(uid, null, name, null, PropertyTypes.Value), small, large);
            // The descriptor has an empty UID and a null name; only the value "L" and the list
            // identify the item.
            var loadedLarge = (SMSelectiveItem)provider.Load(F.CreateSelectiveItemSmartModel(Guid.Empty, null, null, null, "L", sizes));

            // Ordering the "Name=Value" strings makes the check independent of stored order:
            // "Large=L" sorts before "Small=S".
            Assert.Equal(new[] { "Large=L", "Small=S" }, loaded.SelectiveItems.Select(i => i.Name + "=" + i.Value).OrderBy(s => s));
            // Every loaded item must point back to the same loaded list instance, not a separate
            // copy.
            Assert.All(loaded.SelectiveItems, i => Assert.Same(loaded, i.SelectiveList));
            Assert.Equal(("Large", "Sizes"), (loadedLarge.Name, loadedLarge.SelectiveList.Name));
            // an item without a list is created on its own
            Assert.NotNull(provider.Persist(F.CreateSelectiveItemSmartModel(Guid.NewGuid(), "Plant", "Loose", null, "X")));
        }

        [Fact]
        public void UnitRoundTripsItsItems()
        {
            var unit = F.CreateUnitBaseSmartModel(Guid.NewGuid(), "Plant", "Length", "Length", "m");
            var metre = F.CreateUnitItemSmartModel(Guid.NewGuid(), "Plant", "Metre", null, 1, 0, "m", unit);
            // A nonzero offset of 0.5 shows the offset is stored rather than left at a default.
            var mm = F.CreateUnitItemSmartModel(Guid.NewGuid(), "Plant", "Millimetre", null, 0.001, 0.5, "mm", unit);
            unit.UnitItems.Add(metre);
            unit.UnitItems.Add(mm);

            var loaded = RoundTrip(unit, (uid, name) => F.CreateUnitBaseSmartModel(uid, null, name, null, null), metre, mm);

            Assert.Equal("m", loaded.Symbol);
            Assert.Equal(2, loaded.UnitItems.Count);
            var item = loaded.UnitItems.Single(i => i.Name == "Millimetre");
            Assert.Equal((0.001, 0.5, "mm"), (item.Factor, item.Offset, item.Symbol));
            Assert.Same(loaded, item.UnitBase);

            // a unit item without a unit, used by a meta property, loads with it
            var each = F.CreateUnitItemSmartModel(Guid.NewGuid(), "Plant", "Each", null, 1, 0, "ea");
            var count = MetaProperty("Count");
            count.UnitItem = each;
            PersistAll(each, count);
            // Count itself serves as the load key here, and the loaded unit item has no unit base.
            Assert.Null(((SMMetaProperty)provider.Load(count)).UnitItem.UnitBase);
        }

        [Fact]
        public void RelationRoundTripsItsTargets()
        {
            var pump = MetaClass("Pump");
            var motor = MetaClass("Motor");
            var drivenBy = F.CreateRelationSmartModel(Guid.NewGuid(), "Plant", "DrivenBy", "Pump driven by motor", pump, motor);

            // Pump and Motor are never persisted on their own before this; their descriptors carry
            // only the UIDs and names used for the targets.
            var loaded = RoundTrip(drivenBy, (uid, name) => F.CreateRelationSmartModel(uid, null, name, null,
                MetaClassDescriptor(pump.UBIKID, "Pump"), MetaClassDescriptor(motor.UBIKID, "Motor")));

            Assert.Equal(("Pump", "Motor"), (loaded.LeftTargetMetaClass.Name, loaded.RightTargetMetaClass.Name));
        }

        [Fact]
        public void MetaProxyRoundTripsItsProxyProperties()
        {
            var pump = MetaClass("Pump");
            Attach(pump, MetaProperty("Flow"));
            PersistAll(pump);
            var value = SMPropertyTypes.GetInstance(PropertyTypes.Value);
            var proxy = F.CreateMetaProxySmartModel(Guid.NewGuid(), "Plant", "PumpProxy", "Pump import", "ERP_PUMP", pump);
            // The checks below read the three flags as primary key, export, import: tag's true,
            // false, true comes back with IsExternalPrimaryKey true, Export false, Import true.
            var tag = F.CreateMetaProxyPropertySmartModel(Guid.NewGuid(), "Plant", "PumpTag", null, "Flow", value, "TAG", true, false, true, null, proxy);
            var note = F.CreateMetaProxyPropertySmartModel(Guid.NewGuid(), "Plant", "PumpNote", null, "Flow", value, "NOTE", false, true, false, null, proxy);
            proxy.MetaProxyProperties.Add(tag);
            proxy.MetaProxyProperties.Add(note);

            var loaded = RoundTrip(proxy, (uid, name) => F.CreateMetaProxySmartModel(uid, null, name, null, null), tag, note);
            // With an empty UID, the note is picked by its name "PumpNote" and by the loaded proxy
            // as owner.
            var noteDescriptor = F.CreateMetaProxyPropertySmartModel(Guid.Empty, null, "PumpNote", null, null, null, null, false, false, false, null, loaded);
            var loadedNote = (SMMetaProxyProperty)provider.Load(noteDescriptor);

            Assert.Equal(("ERP_PUMP", "Pump"), (loaded.ExternalID, loaded.TargetMetaClass.Name));
            var loadedTag = loaded.MetaProxyProperties.Single(p => p.Name == "PumpTag");
            Assert.Equal(("TAG", true, true, false, "Flow"), (loadedTag.ExternalPropertyID, loadedTag.IsExternalPrimaryKey, loadedTag.Import, loadedTag.Export, loadedTag.CYVIVEXPropertyName));
            Assert.Equal(("NOTE", false, false, true), (loadedNote.ExternalPropertyID, loadedNote.IsExternalPrimaryKey, loadedNote.Import, loadedNote.Export));
            Assert.Equal(2, loaded.MetaProxyProperties.Count);
        }

        [Fact]
        public void WorkflowRoundTripsItsXaml()
        {
            var approval = F.CreateWorkflowSmartModel(Guid.NewGuid(), "Plant", "Approval", "Approve changes", "<Activity />");

            var loaded = RoundTrip(approval, (uid, name) => F.CreateWorkflowSmartModel(uid, null, name, null, null));

            Assert.Equal("<Activity />", loaded.XAML);
        }

        [Fact]
        public void ClassCodeComesBackOnTheNextLoadAndSurvivesAModelWithoutCode()
        {
            var pump = MetaClass("Pump");
            Attach(pump, MetaProperty("Flow"));
            var loaded = RoundTrip(pump, MetaClassDescriptor);
            // A freshly loaded class carries code lists, with one property code entry for its
            // single meta property, Flow.
            Assert.NotEmpty(loaded.Code.EventCodeList);
            Assert.Equal("Flow", loaded.Code.PropertyCodeList.Single().Name);
            loaded.Code.CustomCodeList.Single().CustomCode = "public int Answer() { return 42; }";
            loaded.Code.MethodCodeList.First().CustomCode = "return \"Pump\";";
            // The edits go back through the loaded model, which has its Code filled in.
            provider.Persist(loaded);

            // A new descriptor forces a reload, so the edited code must have been stored in the
            // kernel.
            var reloaded = (SMMetaClass)provider.Load(MetaClassDescriptor(pump.UBIKID, "Pump"));
            Assert.Equal("public int Answer() { return 42; }", reloaded.Code.CustomCodeList.Single().CustomCode);
            Assert.Equal("return \"Pump\";", reloaded.Code.MethodCodeList.First().CustomCode);
            // a snippet sent as a data contract stays unchanged when its custom code is its default code
            var unchanged = reloaded.Code.EventCodeList.First();
            // Setting the custom code to the default code is the case under test: after the
            // DataContractSerializer write and read, IsOverridden must be false.
            unchanged.CustomCode = unchanged.DefaultCode;
            var serializer = new DataContractSerializer(typeof(SMCodeSnippetEvent));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, unchanged);
            // The stream is rewound before reading, since WriteObject leaves it at the end.
            stream.Position = 0;
            Assert.False(((SMCodeSnippetEvent)serializer.ReadObject(stream)).IsOverridden);

            // a model without code (Code not loaded) that persists its dependencies leaves the kernel's code as it is
            var withoutCode = MetaClassDescriptor(pump.UBIKID, "Pump");
            // The descriptor's Code is not loaded, yet the flag makes this persist write its
            // direct dependencies, here a new Flow meta property.
            withoutCode.AreDirectDependenciesSpecified = true;
            Attach(withoutCode, MetaProperty("Flow"));
            provider.Persist(withoutCode);
            // The method code edited earlier still comes back after this persist.
            Assert.Equal("return \"Pump\";", ((SMMetaClass)provider.Load(withoutCode)).Code.MethodCodeList.First().CustomCode);
        }

        [Fact]
        public void ObjectsAreFoundByUidAndByName()
        {
            var models = new SMObject[]
            {
                MetaClass("Pump"),
                MetaProperty("Flow"),
                F.CreateUnitBaseSmartModel(Guid.NewGuid(), "Plant", "Length", null, "m"),
                F.CreateWorkflowSmartModel(Guid.NewGuid(), "Plant", "Approval", null, "<Activity />"),
            };
            foreach (SMObject model in models)
            {
                string name = model.Name;
                Guid? uid = provider.Persist(model);

                // With the name changed, the lookup can succeed only through the UID.
                model.Name = "Renamed";
                Assert.Equal(uid, provider.FindCYVIVEXObject(model)?.UID);
                // The name is restored before the UID is replaced, so this lookup can succeed only
                // through the name.
                model.Name = name;
                model.UBIKID = Guid.NewGuid();
                Assert.Equal(uid, provider.FindCYVIVEXObject(model)?.UID);
                // Now the UID is new and the name is unknown, so nothing matches and the result is
                // null.
                model.Name = "Unknown";
                Assert.Null(provider.FindCYVIVEXObject(model));
            }
        }

        [Fact]
        public void PersistAfterAChangeUpdatesTheSameKernelObject()
        {
            var pump = MetaClass("Pump");
            Attach(pump, MetaProperty("Flow"));
            var rotating = Classification("Rotating");
            Attach(rotating, MetaProperty("Speed"));
            var driven = Classification("Driven", rotating);
            PersistAll(rotating);
            // Driven, a classification, goes through the same path as a meta class.
            foreach (SMMetaClass model in new SMMetaClass[] { pump, driven })
            {
                Guid? uid = provider.Persist(model);
                var loaded = (SMMetaClass)provider.Load(model);
                loaded.Description = "Changed";

                // A second persist of the changed, loaded model returns the same UID instead of
                // creating a new object.
                Assert.Equal(uid, provider.Persist(loaded));
                // Exactly one META_CLASS instance has that name, so the update created no
                // duplicate.
                Assert.Single(env.GetSystemMetaClass(SystemObjects.META_CLASS).AllInstances(model.Name));
                Assert.Equal("Changed", provider.FindCYVIVEXObject(model).Description);
            }

            // own meta properties are added and inherited ones stay inherited
            var loadedPump = (SMMetaClass)provider.Load(pump);
            Attach(loadedPump, MetaProperty("Head"));
            provider.Persist(loadedPump);
            // The kernel class ends up with its own Flow and the new Head, sorted by name for the
            // check.
            Assert.Equal(new[] { "Flow", "Head" }, ((MetaClass)provider.FindCYVIVEXObject(pump)).MetaProperties.Select(mp => mp.Name).OrderBy(n => n));
            // Speed belongs to Rotating, Driven's parent, and is not copied onto Driven's kernel
            // class.
            Assert.Empty(((MetaClass)provider.FindCYVIVEXObject(driven)).MetaProperties);
        }

        [Fact]
        public void PersistOfADeletedModelDeletesItsKernelObject()
        {
            var pump = MetaClass("Pump");
            Attach(pump, MetaProperty("Flow"));
            var approval = F.CreateWorkflowSmartModel(Guid.NewGuid(), "Plant", "Approval", null, "<Activity />");
            foreach (SMObject model in new SMObject[] { pump, approval })
            {
                // The kernel object is fetched before deletion so its IsDeleted can be checked
                // once the model no longer resolves.
                BaseClass kernelObject = env.CYVIVEXDataFactory().GetBaseObject(null, provider.Persist(model).Value);
                model.Deleted = true;

                // Persisting a model flagged Deleted returns null, and afterwards neither Find nor
                // Load returns anything for it.
                Assert.Null(provider.Persist(model));
                Assert.True(kernelObject.IsDeleted);
                Assert.Null(provider.FindCYVIVEXObject(model));
                Assert.Null(provider.Load(model));
            }
        }

        [Fact]
        public void SystemObjectsAreLeftAlone()
        {
            // The UIDs are random, so these system objects are reached through the names
            // "BASECLASS" and "CATEGORY".
            var baseClass = MetaClassDescriptor(Guid.NewGuid(), "BASECLASS");
            var categories = F.CreateSelectiveListSmartModel(Guid.NewGuid(), null, "CATEGORY", null, PropertyTypes.Value);
            foreach (SMObject descriptor in new SMObject[] { baseClass, categories })
            {
                SMObject system = provider.Load(descriptor);
                Assert.True(system.IsSystemObject);
                BaseClass kernelObject = provider.FindCYVIVEXObject(system);
                system.Description = "Changed";
                // Both persists, with a changed description and then with Deleted set, must leave
                // the kernel object as it was.
                provider.Persist(system);
                system.Deleted = true;
                provider.Persist(system);

                // The kernel description stays null despite "Changed", and the object is not
                // deleted.
                Assert.Null(kernelObject.Description);
                Assert.False(kernelObject.IsDeleted);
                // The original descriptor still resolves to the same kernel instance.
                Assert.Same(kernelObject, provider.FindCYVIVEXObject(descriptor));
            }
        }
    }
}
