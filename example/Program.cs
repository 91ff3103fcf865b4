/*
 * Builds a small plant model, persists each part through the provider and loads most of it back
 * into a Situation. It then clones that situation, edits the clone and merges the two, printing
 * one line per merged model. The factory and provider both come from CommonAccess. The provider is
 * bound to the environment created first, so the environment must exist before any Persist or Load
 * call.
 */
using System;
using System.Linq;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Example
{
    /// <summary>
    /// Does the host's part: a kernel environment (the in-memory stand-in), then the library's jobs through
    /// CommonAccess on a small model: build, persist, load back, merge with a changed copy, print.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            var environment = new CYVIVEXEnvironment("English", "German");
            var factory = CommonAccess.SmartModelFactory;
            var provider = CommonAccess.SmartModelProvider(environment);

            // a meta class with two meta properties, one of them with a selective list, and an instance of it
            var sizes = factory.CreateSelectiveListSmartModel(Guid.NewGuid(), "Plant", "Sizes", "Pump sizes", PropertyTypes.Value);
            // Each item gets a null description and a short value ("S" or "L"); Describe later
            // prints these values through the list's SelectiveItems.
            var small = factory.CreateSelectiveItemSmartModel(Guid.NewGuid(), "Plant", "Small", null, "S", sizes);
            var large = factory.CreateSelectiveItemSmartModel(Guid.NewGuid(), "Plant", "Large", null, "L", sizes);
            sizes.SelectiveItems.Add(small);
            sizes.SelectiveItems.Add(large);
            var tag = factory.CreateMetaPropertySmartModel(Guid.NewGuid(), "Plant", "Tag", "Tag number", PropertyTypes.Value);
            var size = factory.CreateMetaPropertySmartModel(Guid.NewGuid(), "Plant", "Size", "Pump size", PropertyTypes.Value);
            // With the list attached, Describe prints this property as "values S, L".
            size.SelectiveList = sizes;
            var pump = factory.CreateMetaClassSmartModel(Guid.NewGuid(), "Plant", "Pump", "A pump");
            pump.MetaProperties.Add(factory.CreateMetaClass2MetaPropertySmartModel(Guid.NewGuid(), pump, tag));
            pump.MetaProperties.Add(factory.CreateMetaClass2MetaPropertySmartModel(Guid.NewGuid(), pump, size));
            // The next lines look properties up by their meta property names, so "Tag" and "Size"
            // must match the names given above.
            var p101 = factory.CreateInstanceSmartModelWithProperties(Guid.NewGuid(), "P-101", "Feed pump", pump);
            p101["Tag"].PropertyValue = "P-101";
            p101["Size"].PropertyValue = "L";

            // persist them into the kernel, then load them back
            SMObject[] models = { sizes, small, large, tag, size, pump, p101 };
            foreach (SMObject model in models)
            {
                provider.Persist(model);
            }
            var loaded = new Situation();
            // Selective items are not loaded on their own; they appear only as members of their
            // list.
            foreach (SMObject model in models.Where(m => !(m is SMSelectiveItem)))
            {
                loaded.AllModels.Add(provider.Load(model));
            }

            // merge the loaded situation with a changed copy of it
            var changed = loaded.Clone();
            changed.AllModels.OfType<SMMetaClass>().Single(m => m.Name == "Pump").Description = "A centrifugal pump";
            changed.AllModels.OfType<SMInstance>().Single()["Size"].PropertyValue = "S";
            // The edited copy is passed first and the loaded situation second.
            Situation merged = CommonAccess.SmartModelMerger.Merge(changed, loaded);

            foreach (SMObject model in merged.AllModels)
            {
                Console.WriteLine(Describe(model));
            }
            return 0;
        }

        /// <summary>
        /// Builds "TypeName Name (Description)" and then appends detail by kind; for example, P-101
        /// as loaded gives "... P-101 (Feed pump): Tag=P-101, Size=L".
        /// </summary>
        private static string Describe(SMObject model)
        {
            string text = model.GetType().Name + " " + model.Name + " (" + model.Description + ")";
            if (model is SMMetaClass)
            {
                text += ": " + string.Join(", ", ((SMMetaClass)model).MetaProperties.Select(l => l.MetaProperty.Name));
            }
            else if (model is SMMetaProperty && ((SMMetaProperty)model).SelectiveList != null)
            {
                text += ": values " + string.Join(", ", ((SMMetaProperty)model).SelectiveList.SelectiveItems.Select(i => i.Value));
            }
            else if (model is SMSelectiveList)
            {
                text += ": " + string.Join(", ", ((SMSelectiveList)model).SelectiveItems.Select(i => i.Name + "=" + i.Value));
            }
            else if (model is SMInstance)
            {
                text += ": " + string.Join(", ", ((SMInstance)model).Properties.Select(p => p.Name + "=" + p.PropertyValue));
            }
            return text;
        }
    }
}
