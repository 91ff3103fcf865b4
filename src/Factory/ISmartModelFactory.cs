/*
 * Declares the contract for building every kind of smart model in two ways: from explicit identity
 * fields (uid, namespace, name, description plus data for that kind) or from kernel objects such
 * as MetaClass, Context, RelationData or Query. Optional trailing parameters let a caller pass in
 * an owner, parent or target model that already exists, so a graph can be built parents first and
 * each child created with its parent. The ACM members build scoped models from an existing
 * unscoped model, and the proxy members describe mappings to external identifiers.
 */
using System;
using CYVIVEX.Content.ACM;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.SmartModelling.Common.Models.Enum;
using CYVIVEX.SmartModelling.Common.SmartModels.Models.Proxy;
using CYVIVEX.Interface;
using System.Collections.Generic;

namespace CYVIVEX.SmartModelling.Common.Factory
{
    public interface ISmartModelFactory
    {
        SMApplication CreateApplicationSmartModel(Guid uid, string nameSpace, string name, string description);
        SMContext CreateContextSmartModel(Guid uid, string nameSpace, string name, string description);
        /// <summary>
        /// The optional parent lets a caller place the new meta class under an existing one; it
        /// defaults to null.
        /// </summary>
        SMMetaClass CreateMetaClassSmartModel(Guid uid, string nameSpace, string name, string description, SMMetaClass parent = null);
        /// <summary>
        /// Links one meta class to one meta property; the uid identifies the link itself, not
        /// either end.
        /// </summary>
        SMMetaClass2MetaProperty CreateMetaClass2MetaPropertySmartModel(Guid uid, SMMetaClass metaClass, SMMetaProperty metaProperty);
        /// <summary>
        /// The two overloads differ only in which type enum they accept, PropertyTypes or
        /// SMPropertyTypes; readOnly defaults to false.
        /// </summary>
        SMMetaProperty CreateMetaPropertySmartModel(Guid uid, string nameSpace, string name, string description, PropertyTypes type, bool readOnly = false);
        SMMetaProperty CreateMetaPropertySmartModel(Guid uid, string nameSpace, string name, string description, SMPropertyTypes type, bool readOnly = false);
        /// <summary>
        /// Unlike the WithoutProperties variant, this takes no namespace and requires the meta
        /// class.
        /// </summary>
        SMInstance CreateInstanceSmartModelWithProperties(Guid uid, string name, string description, SMMetaClass metaClass);
        /// <summary>
        /// The meta class is optional here, so an instance can be created with no meta class given.
        /// </summary>
        SMInstance CreateInstanceSmartModelWithoutProperties(Guid uid, string nameSpace, string name, string description, SMMetaClass metaClass = null);
        /// <summary>
        /// Builds a property from its meta property; value and owner are optional and default to
        /// null.
        /// </summary>
        SMProperty CreatePropertySmartModel(SMMetaProperty metaProperty,object value=null,SMInstance owner=null);
        /// <summary>
        /// Builds a property from explicit identity fields rather than from a meta property.
        /// </summary>
        SMProperty CreatePropertySmartModel(Guid uid, string nameSpace, string name, string description, object value=null, SMInstance owner=null);
        /// <summary>
        /// The item's value is required, and the list it belongs to may be given later or left
        /// null.
        /// </summary>
        SMSelectiveItem CreateSelectiveItemSmartModel(Guid uid, string nameSpace, string name, string description, object value, SMSelectiveList selectiveList = null);
        /// <summary>
        /// The selective list overloads also differ only in the data type enum they accept.
        /// </summary>
        SMSelectiveList CreateSelectiveListSmartModel(Guid uid, string nameSpace, string name, string description, PropertyTypes dataType);
        SMSelectiveList CreateSelectiveListSmartModel(Guid uid, string nameSpace, string name, string description, SMPropertyTypes dataType);
        SMUnit CreateUnitBaseSmartModel(Guid uid, string nameSpace, string name, string description, string symbol);
        /// <summary>
        /// A unit item carries a factor, an offset and a symbol, and may be tied to a unit base.
        /// </summary>
        SMUnitItem CreateUnitItemSmartModel(Guid uid, string nameSpace, string name, string description, double factor, double offset, string symbol, SMUnit unitBase = null);
        // classification is extraordinary metaclass
        SMClassification CreateClassificationSmartModel(Guid uid, string nameSpace, string name, string description, SMClassification parent = null);
        /// <summary>
        /// A null filterMetaClass creates a query with no meta class filter set.
        /// </summary>
        SMQuery CreateQuerySmartModel(Guid uid, string nameSpace, string name, string description, SMMetaClass filterMetaClass = null);
        SMQueryItem CreateQueryItemSmartModel(Guid uid, string nameSpace, string name, string description, SMQuery smQuery = null);
        /// <summary>
        /// Carries the comparison operator as a string, whether the item is AND-linked, a
        /// comparison value and a nullable position index.
        /// </summary>
        SMQueryItem CreateQueryItemSmartModel(Guid uid, string nameSpace, string name, string description, string comparisonOperator, bool isAndLink, object value, int? index, SMQuery smQuery = null);

        /// <summary>
        /// The workflow definition is passed as a XAML string.
        /// </summary>
        SMWorkflow CreateWorkflowSmartModel(Guid uid, string nameSpace, string name, string description, string xaml);
        /// <summary>
        /// Both relation targets are optional meta classes for the left and right ends.
        /// </summary>
        SMRelation CreateRelationSmartModel(Guid uid, string nameSpace, string name, string description, SMMetaClass leftTarget = null, SMMetaClass rightTarget = null);
        /// <summary>
        /// This overload takes no identity fields, only the two instances and the relation.
        /// </summary>
        SMRelationInstance CreateRelationInstanceSmartModel(SMInstance leftInstance, SMInstance rightInstance, SMRelation relation);
        SMRelationInstance CreateRelationInstanceSmartModel(Guid uid, string nameSpace, string name, string description, SMInstance leftInstance, SMInstance rightInstance, SMRelation relation);

        //ACM
        SMScopedMetaClass CreateScopedMetaClassSmartModel(SMMetaClass sMMetaClass);
        /// <summary>
        /// Each scoped model wraps its unscoped model; the scope container is optional.
        /// </summary>
        SMScopedMetaProperty CreateScopedMetaPropertySmartModel(SMMetaProperty mp, SMScopedMetaClass scopedMetaClass = null);
        SMScopedInstance CreateScopedInstanceSmartModel(SMInstance instance, SMScopedMetaClass mcs = null);
        SMScopedQuery CreateScopedQuerySmartModel(SMQuery sMQuery, SMCollection<SMScopedQueryItem> list = null);
        SMScopedQueryItem CreateScopedQueryItemSmartModel(SMQueryItem smQueryItem, SMScopedQuery scope = null);
        /// <summary>
        /// Connects a parent and a child meta class within a context; the optional reference is a
        /// plain SMObject, either a meta property or a relation.
        /// </summary>
        SMScopedConnection CreateScopedConnectionSmartModel(Guid uid, string nameSpace, string name, string description,
            SMMetaClass parent, SMMetaClass child, SMContext ctx,SMObject referenceMetaPropertyOrRelation = null);

        // INTERFACE
        SMMetaProxy CreateMetaProxySmartModel(Guid id, string nameSpace, string name, string descr, string externalId, SMMetaClass targetMetaClass = null);

        /// <summary>
        /// Maps a property name to an external ID, with flags for primary key, export and import;
        /// the reference target and parent are optional.
        /// </summary>
        SMMetaProxyProperty CreateMetaProxyPropertySmartModel(Guid id, string nameSpace, string name, string descr,
           string cyvivexPropertyName, SMPropertyTypes dataType, string externalID, bool isPK, bool export, bool import, SMMetaProxy smReferenceTarget = null, SMMetaProxy parent = null);
        
        //Build from CYVIVEX Kernel objects
        SMApplication CreateApplicationSmartModel(ApplicationContext app);
        SMContext CreateContextSmartModel(Context context);
        SMMetaClass CreateMetaClassSmartModel(MetaClass metaClass, SMMetaClass parent = null);
        SMMetaClass2MetaProperty CreateMetaClass2MetaPropertySmartModel(RelationData rd, SMMetaClass metaClass = null, SMMetaProperty metaProperty = null);
        SMMetaProperty CreateMetaPropertySmartModel(MetaProperty metaProperty);
        /// <summary>
        /// An optional dictionary of meta properties keyed by string can be supplied along with the
        /// meta class.
        /// </summary>
        SMInstance CreateInstanceSmartModel(BaseClass content, SMMetaClass metaClass=null, Dictionary<string, SMMetaProperty> propertyDictionary = null);
        /// <summary>
        /// Takes both the kernel property and its kernel owner, plus an optional smart model owner
        /// and meta property.
        /// </summary>
        SMProperty CreatePropertySmartModel(BaseProperty property, BaseClass realOwner, SMInstance owner = null, SMMetaProperty smp = null);
        SMSelectiveList CreateSelectiveListSmartModel(ISelectiveList selectiveList);
        SMSelectiveItem CreateSelectiveItemSmartModel(ISelectiveItem selectiveItem, SMSelectiveList smList = null);
        SMUnit CreateUnitBaseSmartModel(Unit unit);
        SMUnitItem CreateUnitItemSmartModel(UnitItem item, SMUnit unitBase = null);
        SMQuery CreateQuerySmartModel(CYVIVEX.Kernel.Query query, SMMetaClass filterMetaClass = null);
        SMQueryItem CreateQueryItemSmartModel(QueryItem queryItem, SMQuery smQuery = null);
        SMClassification CreateClassificationSmartModel(MetaClass classification, SMClassification parent = null);
        /// <summary>
        /// The scoped kernel overloads each require the unscoped model that already exists, not an
        /// optional one.
        /// </summary>
        SMScopedMetaClass CreateScopedMetaClassSmartModel(MetaClassScope scope, SMMetaClass scopedModel);
        SMScopedMetaProperty CreateScopedMetaPropertySmartModel(RelationData instance, SMMetaProperty scopedModel, SMScopedMetaClass smc);
        SMScopedQuery CreateScopedQuerySmartModel(QueryScope scope, SMQuery scopedModel);
        SMScopedQueryItem CreateScopedQueryItemSmartModel(RelationData instance, SMQueryItem scopedModel, SMScopedQuery scope);
        SMWorkflow CreateWorkflowSmartModel(CYVIVEX.Kernel.Workflow workflow);
        SMRelation CreateRelationSmartModel(Relationship relation, SMMetaClass leftTarget = null, SMMetaClass rightTarget = null);
        SMRelationInstance CreateRelationInstanceSmartModel(RelationData relationInstance, SMInstance leftInstance = null, SMInstance rightInstance = null, SMRelation relation=null);

        // INTERFACE
        SMMetaProxy CreateMetaProxySmartModel(MetaProxy metaProxy, SMMetaClass targetMetaClass);

       /// <summary>
       /// Unlike most overloads, the parent proxy here has no default and must be passed.
       /// </summary>
       SMMetaProxyProperty CreateMetaProxyPropertySmartModel(ProxyPropertyImportInformation info, RelationData rd, SMMetaProxy parent);
    }
}
