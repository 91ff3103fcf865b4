/*
 * Builds smart-model objects (applications, contexts, meta classes and properties, instances,
 * queries, relations, scoped views, selective lists, units and meta proxies), either from raw
 * field values or from kernel content objects. Most creators construct the model and route
 * identity through SetCommonFields, which writes UBIKID, Namespace, Name and Description. The
 * overloads that take kernel objects read those objects' fields and delegate to the raw overloads.
 * They then copy the icon with SetIconOnSmartModel and stamp a GradeOfSpecification saying how
 * much of the model was filled in. Nested content values are converted recursively, partly through
 * the shared CommonAccess.SmartModelFactory. System properties such as order, priority, lock
 * status and visibility are read with ReadSystemPropertyValue.
 */
using System;
using System.Collections.Generic;
using CYVIVEX.Content.ACM;
using CYVIVEX.Interface;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.SmartModelling.Common.SmartModels.Models.Proxy;
using CYVIVEX.SmartModelling.Common.Models.Enum;
using CYVIVEX.Kernel.Content.Service;
using ACMVisibility = CYVIVEX.Content.ACM.ACMVisibility;

namespace CYVIVEX.SmartModelling.Common.Factory
{
    /// <summary>
    /// Holds no fields, so every call works only on its arguments and on the objects it creates.
    /// The helpers SetCommonFields, SetIconOnSmartModel and ReadSystemPropertyValue are protected,
    /// so a derived factory can reuse them.
    /// </summary>
    public class SmartModelFactory : ISmartModelFactory
    {
        /// <summary>
        /// Writes the four identity fields onto an already constructed model, which lets one helper
        /// serve every SMObject subtype. Null strings are stored as given, and the Guid is not
        /// checked or replaced.
        /// </summary>
        protected void SetCommonFields(Guid uid, string nameSpace, string name, string description, SMObject obj)
        {
            obj.UBIKID = uid;
            obj.Namespace = nameSpace;
            obj.Name = name;
            obj.Description = description;
        }

        /// <summary>
        /// Raw overload: sets only the identity fields, with no icon and no grade of specification.
        /// The ApplicationContext overload further down builds on it.
        /// </summary>
        public SMApplication CreateApplicationSmartModel(Guid uid, string nameSpace, string name, string description)
        {
            var smApplication = new SMApplication();
            SetCommonFields(uid, nameSpace, name, description, smApplication);
            return smApplication;
        }

        public SMContext CreateContextSmartModel(Guid uid, string nameSpace, string name, string description)
        {
            var smContext = new SMContext();
            SetCommonFields(uid, nameSpace, name, description, smContext);
            return smContext;
        }

        /// <summary>
        /// The parent is assigned even when it is null, so a null argument yields a root meta
        /// class. No grade of specification is set here.
        /// </summary>
        public SMMetaClass CreateMetaClassSmartModel(Guid uid, string nameSpace, string name, string description,
            SMMetaClass parent = null)
        {
            var smMetaClass = new SMMetaClass();
            SetCommonFields(uid, nameSpace, name, description, smMetaClass);
            smMetaClass.Parent = parent;
            return smMetaClass;
        }

        /// <summary>
        /// The kernel PropertyTypes value is wrapped through SMPropertyTypes.GetInstance.
        /// AreDirectDependenciesSpecified is set to true immediately, because this overload fills
        /// in everything it accepts.
        /// </summary>
        public SMMetaProperty CreateMetaPropertySmartModel(Guid uid, string nameSpace, string name, string description,
            PropertyTypes type, bool readOnly = false)
        {
            var smMetaProperty = new SMMetaProperty();
            SetCommonFields(uid, nameSpace, name, description, smMetaProperty);
            smMetaProperty.DataType = SMPropertyTypes.GetInstance(type);
            smMetaProperty.ReadOnly = readOnly;
            smMetaProperty.AreDirectDependenciesSpecified = true;
            return smMetaProperty;
        }

        /// <summary>
        /// Unwraps the SMPropertyTypes to its CYVIVEXValue and delegates, so both overloads end in
        /// the same GetInstance lookup. A null type throws a NullReferenceException before any
        /// model is built.
        /// </summary>
        public SMMetaProperty CreateMetaPropertySmartModel(Guid uid, string nameSpace, string name, string description,
            SMPropertyTypes type, bool readOnly = false)
        {
            return CreateMetaPropertySmartModel(uid, nameSpace, name, description, type.CYVIVEXValue, readOnly);
        }

        /// <summary>
        /// The link takes its namespace from the meta class but its name and description from the
        /// meta property. For example, property Weight on a class in namespace Plant gives a link
        /// named Weight in namespace Plant. Both arguments are dereferenced here, so neither may be
        /// null.
        /// </summary>
        public SMMetaClass2MetaProperty CreateMetaClass2MetaPropertySmartModel(Guid uid, SMMetaClass metaClass,
            SMMetaProperty metaProperty)
        {
            var smMetaClass2MetaProperty = new SMMetaClass2MetaProperty();
            SetCommonFields(uid, metaClass.Namespace, metaProperty.Name, metaProperty.Description,
                smMetaClass2MetaProperty);
            smMetaClass2MetaProperty.MetaClass = metaClass;
            smMetaClass2MetaProperty.MetaProperty = metaProperty;
            smMetaClass2MetaProperty.AreDirectDependenciesSpecified = true;
            return smMetaClass2MetaProperty;
        }

        /// <summary>
        /// Builds an instance together with one valueless SMProperty for each meta property of its
        /// class: own ones first, then inherited ones. The namespace comes from the meta class.
        /// With a null meta class, the instance gets a null namespace, no properties and no grade
        /// change.
        /// </summary>
        public SMInstance CreateInstanceSmartModelWithProperties(Guid uid, string name, string description,
            SMMetaClass metaClass)
        {
            var instance = CreateInstanceSmartModelWithoutProperties(uid, metaClass != null ? metaClass.Namespace : null,
                name, description, metaClass);

            if (metaClass != null)
            {
                // Collects the class's own link entries and then the inherited ones into one list
                // to iterate.
                var metaPropList = new SMCollection<SMMetaClass2MetaProperty>(metaClass.MetaProperties, true);
                metaPropList.AddAll(metaClass.InheritedMetaProperties);
                foreach (var smMc2Mp in metaPropList)
                {
                    // Each property is keyed by its meta property's UBIKID and has a null value.
                    // It points back to the instance as its owner.
                    var prop = CreatePropertySmartModel(smMc2Mp.MetaProperty, null, instance);
                    prop.GradeOfSpecification = GradeOfSpecification.DIRECT_DEPENDENCIES_SPECIFIED;
                    instance.Properties.Add(prop);
                }
                metaPropList.Clear();
                // The instance is marked DIRECT_DEPENDENCIES_SPECIFIED only after all properties
                // have been added.
                instance.GradeOfSpecification = GradeOfSpecification.DIRECT_DEPENDENCIES_SPECIFIED;
            
            }
            return instance;
        }

        /// <summary>
        /// Assigns the meta class and the identity fields but creates no properties. Instances
        /// built here, such as converted reference values, carry no property data.
        /// </summary>
        public SMInstance CreateInstanceSmartModelWithoutProperties(Guid uid, string nameSpace, string name,
            string description, SMMetaClass metaClass = null)
        {
            var smInstance = new SMInstance();
            smInstance.MetaClass = metaClass;
            SetCommonFields(uid, nameSpace, name, description, smInstance);
            return smInstance;
        }

        /// <summary>
        /// The property reuses the meta property's UBIKID, namespace, name and description. Every
        /// property created from the same meta property therefore shares that one UBIKID.
        /// </summary>
        public SMProperty CreatePropertySmartModel(SMMetaProperty metaProperty, object value = null,
            SMInstance owner = null)
        {
            var smProp = CreatePropertySmartModel(metaProperty.UBIKID, metaProperty.Namespace,
                metaProperty.Name, metaProperty.Description, value, owner);
            smProp.MetaProperty = metaProperty;
            return smProp;
        }

        /// <summary>
        /// mpUid becomes the property's UBIKID, so callers pass a meta property id here, not a
        /// fresh id for the property.
        /// </summary>
        public SMProperty CreatePropertySmartModel(Guid mpUid, string nameSpace, string name, string description,
            object value = null, SMInstance owner = null)
        {
            var smProp = new SMProperty();
            SetCommonFields(mpUid, nameSpace, name, description, smProp);
            smProp.PropertyValue = value;
            smProp.Instance = owner;
            return smProp;
        }

        /// <summary>
        /// The parent is assigned only when one is given, so a null argument leaves whatever Parent
        /// the SMClassification constructor set.
        /// </summary>
        public SMClassification CreateClassificationSmartModel(Guid uid, string nameSpace, string name, string description,
            SMClassification parent = null)
        {
            var classification = new SMClassification();
            SetCommonFields(uid, nameSpace, name, description, classification);
            if (parent != null)
            {
                classification.Parent = parent;
            }

            return classification;
        }

        public SMQuery CreateQuerySmartModel(Guid uid, string nameSpace, string name, string description,
            SMMetaClass filterMetaClass = null)
        {
            var query = new SMQuery();
            SetCommonFields(uid, nameSpace, name, description, query);
            query.FilterClass = filterMetaClass;
            return query;
        }

        /// <summary>
        /// Convenience overload: null operator and value, an AND link and no index, so OrderID
        /// keeps its default.
        /// </summary>
        public SMQueryItem CreateQueryItemSmartModel(Guid uid, string nameSpace, string name, string description,
            SMQuery smQuery = null)
        {
            return CreateQueryItemSmartModel(uid, nameSpace, name, description, null, true, null, null, smQuery);
        }

        public SMQueryItem CreateQueryItemSmartModel(Guid uid, string nameSpace, string name, string description,
            string comparisonOperator, bool isAndLink, object value, int? index, SMQuery smQuery = null)
        {
            var queryItem = new SMQueryItem();
            SetCommonFields(uid, nameSpace, name, description, queryItem);
            queryItem.FilterValue = value;
            // The link is stored as the text AND or OR, chosen from the boolean.
            queryItem.Link = isAndLink ? "AND" : "OR";
            queryItem.Operator = comparisonOperator;
            // OrderID is written only when an index is supplied. For example, index 4 sets OrderID
            // to 4, while null leaves the constructor's value.
            if (index.HasValue)
            {
                queryItem.OrderID = index.Value;
            }
            queryItem.Query = smQuery;
            return queryItem;
        }

        /// <summary>
        /// Stores the XAML text unchanged; nothing here parses or validates it.
        /// </summary>
        public SMWorkflow CreateWorkflowSmartModel(Guid uid, string nameSpace, string name, string description,
            string xaml)
        {
            var smWorkflow = new SMWorkflow();
            SetCommonFields(uid, nameSpace, name, description, smWorkflow);
            smWorkflow.XAML = xaml;
            return smWorkflow;
        }

        /// <summary>
        /// Either target may be null and is stored as given. The Relationship overload below fills
        /// in missing targets before calling this.
        /// </summary>
        public SMRelation CreateRelationSmartModel(Guid uid, string nameSpace, string name, string description,
            SMMetaClass leftTarget = null, SMMetaClass rightTarget = null)
        {
            var smRelation = new SMRelation();
            SetCommonFields(uid, nameSpace, name, description, smRelation);
            smRelation.LeftTargetMetaClass = leftTarget;
            smRelation.RightTargetMetaClass = rightTarget;
            return smRelation;
        }

        /// <summary>
        /// Generates a fresh Guid and leaves namespace, name and description null. Each call gives
        /// a distinct id even for the same pair of instances.
        /// </summary>
        public SMRelationInstance CreateRelationInstanceSmartModel(SMInstance leftInstance, SMInstance rightInstance,
            SMRelation relation)
        {
            return CreateRelationInstanceSmartModel(Guid.NewGuid(), null, null, null, leftInstance, rightInstance,
                relation);
        }

        public SMRelationInstance CreateRelationInstanceSmartModel(Guid uid, string nameSpace, string name,
            string description, SMInstance leftInstance, SMInstance rightInstance, SMRelation relation)
        {
            var smRelationInstance = new SMRelationInstance();
            SetCommonFields(uid, nameSpace, name, description, smRelationInstance);
            smRelationInstance.LeftInstance = leftInstance;
            smRelationInstance.RightInstance = rightInstance;
            smRelationInstance.Relation = relation;
            return smRelationInstance;
        }

        /// <summary>
        /// With a meta class, the scope copies its naming, keeps a reference to it in SMObject and
        /// gets a new random UBIKID, not the class's id. With null, only a fresh UBIKID is set.
        /// </summary>
        public SMScopedMetaClass CreateScopedMetaClassSmartModel(SMMetaClass mc)
        {
            var smc = new SMScopedMetaClass();
            if (mc != null)
            {
                SetCommonFields(Guid.NewGuid(), mc.Namespace, mc.Name, mc.Description, smc);
                smc.SMObject = mc;
            }
            else
            {
                smc.UBIKID = Guid.NewGuid();
            }

            return smc;
        }

        /// <summary>
        /// A null mp is tolerated: the naming fields and SMObject stay null. UBIKID is always a new
        /// Guid.
        /// </summary>
        public SMScopedMetaProperty CreateScopedMetaPropertySmartModel(SMMetaProperty mp, SMScopedMetaClass smc = null)
        {
            var smp = new SMScopedMetaProperty();
            SetCommonFields(Guid.NewGuid(), mp != null ? mp.Namespace : null, mp != null ? mp.Name : null, 
                mp != null ? mp.Description : null, smp);
            smp.SMObject = mp;
            smp.MetaClassScope = smc;
            return smp;
        }

        /// <summary>
        /// Unlike the other scoped creators, this one reuses the instance's own UBIKID instead of a
        /// new Guid. It dereferences instance, so instance must not be null.
        /// </summary>
        public SMScopedInstance CreateScopedInstanceSmartModel(SMInstance instance, SMScopedMetaClass mcs = null)
        {
            var si = new SMScopedInstance();
            SetCommonFields(instance.UBIKID, instance.Namespace, instance.Name, instance.Description, si);
            si.SMObject = instance;
            si.MetaClassScope = mcs;
            return si;
        }

        /// <summary>
        /// Items from list are appended to ScopedQueryItems with AddAll. A null list leaves the
        /// collection as constructed. The scope gets a new Guid whether or not a query is given.
        /// </summary>
        public SMScopedQuery CreateScopedQuerySmartModel(SMQuery smQuery, SMCollection<SMScopedQueryItem> list = null)
        {
            SMScopedQuery sq = new SMScopedQuery();
            SetCommonFields(Guid.NewGuid(), smQuery != null ? smQuery.Namespace : null, smQuery != null ? smQuery.Name : null,
                smQuery != null ? smQuery.Description : null, sq);
            sq.SMObject = smQuery;
            if (list != null)
            {
                sq.ScopedQueryItems.AddAll(list);
            }

            return sq;
        }

        /// <summary>
        /// With a null query item, only construction happens: no id, naming or SMObject is set, and
        /// scope is then not assigned either.
        /// </summary>
        public SMScopedQueryItem CreateScopedQueryItemSmartModel(SMQueryItem smQueryItem, SMScopedQuery scope = null)
        {
            var sqi = new SMScopedQueryItem();
            if (smQueryItem != null)
            {
                SetCommonFields(Guid.NewGuid(), smQueryItem.Namespace, smQueryItem.Name, smQueryItem.Description, sqi);
                sqi.SMObject = smQueryItem;
                sqi.QueryScope = scope;
            }

            return sqi;
        }

        /// <summary>
        /// The optional reference (meta property or relation) goes into SMObject. Parent, child and
        /// context are stored as given, without null checks.
        /// </summary>
        public SMScopedConnection CreateScopedConnectionSmartModel(Guid uid, string nameSpace, string name,
            string description, SMMetaClass parent, SMMetaClass child, SMContext ctx,
            SMObject referenceMetaPropertyOrRelation = null)
        {
            var smRef = new SMScopedConnection();
            SetCommonFields(uid, nameSpace, name, description, smRef);
            smRef.SMObject = referenceMetaPropertyOrRelation;
            smRef.Parent = parent;
            smRef.Child = child;
            smRef.Context = ctx;
            return smRef;
        }

        /// <summary>
        /// Same PropertyTypes-to-SMPropertyTypes wrapping as for meta properties. No items are
        /// added here.
        /// </summary>
        public SMSelectiveList CreateSelectiveListSmartModel(Guid uid, string nameSpace, string name, string description,
            PropertyTypes dataType)
        {
            var smSelective = new SMSelectiveList();
            SetCommonFields(uid, nameSpace, name, description, smSelective);
            smSelective.DataType = SMPropertyTypes.GetInstance(dataType);
            return smSelective;
        }

        /// <summary>
        /// Unwraps CYVIVEXValue and delegates; a null dataType throws before any list is built.
        /// </summary>
        public SMSelectiveList CreateSelectiveListSmartModel(Guid uid, string nameSpace, string name, string description,
            SMPropertyTypes dataType)
        {
            return CreateSelectiveListSmartModel(uid, nameSpace, name, description, dataType.CYVIVEXValue);
        }

        /// <summary>
        /// Converts kernel content values before storing them. A MetaClass becomes an SMMetaClass.
        /// Any other BaseClass becomes a property-less SMInstance whose meta class is converted
        /// too. All other values, null included, are stored unchanged.
        /// </summary>
        public SMSelectiveItem CreateSelectiveItemSmartModel(Guid uid, string nameSpace, string name, string description,
            object value,
            SMSelectiveList selectiveList = null)
        {
            var smSelective = new SMSelectiveItem();
            SetCommonFields(uid, nameSpace, name, description, smSelective);
            if (value is BaseClass)
            {
                var baseClass = (BaseClass) value;
                // MetaClass is tested first because it is itself a BaseClass and would otherwise
                // be taken as an instance.
                if (value is MetaClass)
                {
                    // This goes through CommonAccess.SmartModelFactory, so the factory registered
                    // there, not necessarily this instance, does the nested conversion.
                    value = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel((MetaClass) baseClass);
                }
                else
                {
                    var smMetaClass = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(baseClass.MetaClass);
                    value = CommonAccess.SmartModelFactory.CreateInstanceSmartModelWithoutProperties(baseClass.UID,
                        baseClass.Namespace,
                        baseClass.Name, baseClass.Description, smMetaClass);
                }
            }
            smSelective.Value = value;
            smSelective.SelectiveList = selectiveList;
            return smSelective;
        }

        public SMUnit CreateUnitBaseSmartModel(Guid uid, string nameSpace, string name, string description,
            string symbol)
        {
            var smUnit = new SMUnit();
            SetCommonFields(uid, nameSpace, name, description, smUnit);
            smUnit.Symbol = symbol;
            return smUnit;
        }

        /// <summary>
        /// Factor and offset are stored as given; this factory does no unit arithmetic with them.
        /// </summary>
        public SMUnitItem CreateUnitItemSmartModel(Guid uid, string nameSpace, string name, string description,
            double factor, double offset, string symbol, SMUnit unitBase = null)
        {
            var smUnitItem = new SMUnitItem();
            SetCommonFields(uid, nameSpace, name, description, smUnitItem);
            smUnitItem.Factor = factor;
            smUnitItem.Offset = offset;
            smUnitItem.Symbol = symbol;
            smUnitItem.UnitBase = unitBase;
            return smUnitItem;
        }

        /// <summary>
        /// Besides storing the target, this writes the new proxy back into
        /// targetMetaClass.MetaProxy, so the link runs both ways and any proxy already set on that
        /// meta class is overwritten.
        /// </summary>
        public SMMetaProxy CreateMetaProxySmartModel(Guid id, string nameSpace, string name, string descr, string externalId,
            SMMetaClass targetMetaClass = null)
        {
            var smMP = new SMMetaProxy();
            SetCommonFields(id, nameSpace, name, descr, smMP);
            smMP.TargetMetaClass = targetMetaClass;
            smMP.ExternalID = externalId;
            if (targetMetaClass != null)
            {
                targetMetaClass.MetaProxy = smMP;
            }
            return smMP;
        }

        /// <summary>
        /// Every argument is stored as given; no field is derived from another. For example, the
        /// data type is not looked up from cyvivexPropertyName.
        /// </summary>
        public SMMetaProxyProperty CreateMetaProxyPropertySmartModel(Guid id, string nameSpace, string name, string descr,
            string cyvivexPropertyName, SMPropertyTypes dataType, string externalID, bool isPK, bool export, bool import,
            SMMetaProxy smReferenceTarget = null, SMMetaProxy parent = null)
        {
            var smMPP = new SMMetaProxyProperty();
            SetCommonFields(id, nameSpace, name, descr, smMPP);

            smMPP.ReferenceTargetMetaProxy = smReferenceTarget;
            smMPP.Export = export;
            smMPP.Import = import;
            smMPP.CYVIVEXPropertyName = cyvivexPropertyName;
            smMPP.ExternalPropertyID = externalID;
            smMPP.IsExternalPrimaryKey = isPK;
            smMPP.MetaProxy = parent;
            smMPP.DataType = dataType;
            return smMPP;
        }

        /// <summary>
        /// Kernel overloads from here on follow one pattern: read the content fields, call the raw
        /// overload, then copy the icon.
        /// </summary>
        public SMApplication CreateApplicationSmartModel(ApplicationContext app)
        {
            var smApp = CreateApplicationSmartModel(app.UID, app.Namespace, app.Name, app.Description);
            SetIconOnSmartModel(smApp, app);
            return smApp;
        }

        public SMContext CreateContextSmartModel(Context context)
        {
            var smContext = CreateContextSmartModel(context.UID, context.Namespace, context.Name, context.Description);
            SetIconOnSmartModel(smContext, context);
            return smContext;
        }

        /// <summary>
        /// Also copies IsSystemObject; the parent is passed through unchanged and is not derived
        /// from the kernel class.
        /// </summary>
        public SMMetaClass CreateMetaClassSmartModel(MetaClass metaClass, SMMetaClass parent = null)
        {
            var smMetaClass = CreateMetaClassSmartModel(metaClass.UID, metaClass.Namespace, metaClass.Name,
                metaClass.Description, parent);
            SetIconOnSmartModel(smMetaClass, metaClass);
            smMetaClass.IsSystemObject = metaClass.IsSystemObject;
            return smMetaClass;
        }

        /// <summary>
        /// Uses the relation data's UID, or a new Guid when instance is null. ChangeLogActive and
        /// OrderID come from the relation's system properties and default to false and 0 when
        /// absent.
        /// </summary>
        public SMMetaClass2MetaProperty CreateMetaClass2MetaPropertySmartModel(RelationData instance,
            SMMetaClass metaClass = null, SMMetaProperty metaProperty = null)
        {
            SMMetaClass2MetaProperty smMetaClass2MetaProperty = CreateMetaClass2MetaPropertySmartModel(instance != null ? instance.UID : Guid.NewGuid(), metaClass, metaProperty);
            if (instance != null)
            {
                // The ?? default applies only when the value is missing; a stored value of another
                // type makes the cast throw InvalidCastException.
                smMetaClass2MetaProperty.ChangeLogActive = (bool) (ReadSystemPropertyValue(instance, SystemStrings.CHANGE_LOG) ?? false);
                smMetaClass2MetaProperty.OrderID = (int) (ReadSystemPropertyValue(instance, SystemStrings.ORDER_ID) ?? 0);
            }

            smMetaClass2MetaProperty.GradeOfSpecification = GradeOfSpecification.DIRECT_DEPENDENCIES_SPECIFIED;

            return smMetaClass2MetaProperty;
        }

        /// <summary>
        /// Builds the detailed meta property view. IsSignature becomes ReadOnly. Category
        /// description, multi-language flag, selective list, unit item, reference target id and
        /// name, order, format string and string length are filled in. The nested list and unit
        /// models are built through the shared factory.
        /// </summary>
        public SMMetaProperty CreateMetaPropertySmartModel(MetaProperty metaProperty)
        {
            var smMetaProp = CreateMetaPropertySmartModel(metaProperty.UID, metaProperty.Namespace, metaProperty.Name,
                metaProperty.Description,
                metaProperty.PropertyType, metaProperty.IsSignature);
            if (metaProperty.CategoryObject != null)
            {
                smMetaProp.Category = metaProperty.CategoryObject.Description;
            }

            smMetaProp.MultiLanguage = metaProperty.MultiLanguage;


            var selective = metaProperty.SelectiveList;
            if (selective != null)
            {
                var smSelectiveList = CommonAccess.SmartModelFactory.CreateSelectiveListSmartModel(
                    metaProperty.SelectiveList);
                smMetaProp.SelectiveList = smSelectiveList;
            }

            var unit = metaProperty.UnitItem;
            if (unit != null)
            {
                // A unit item without an SI unit gets a null unit base, which is passed on to
                // CreateUnitItemSmartModel.
                var siunit = unit.SIUnit == null ? null : CommonAccess.SmartModelFactory.CreateUnitBaseSmartModel(unit.SIUnit);
                var unitItem = CommonAccess.SmartModelFactory.CreateUnitItemSmartModel(metaProperty.UnitItem, siunit);
                smMetaProp.UnitItem = unitItem;
            }


            smMetaProp.DataType = SMPropertyTypes.GetInstance(metaProperty.PropertyType);

            // Only the target meta class's id and name are copied; no SMMetaClass is built for the
            // reference target.
            if (metaProperty.MetaReference != null)
            {
                var target = metaProperty.MetaReference.TargetMetaClass;
                if (target != null)
                {
                    smMetaProp.ReferenceUID = target.UID;
                    smMetaProp.ReferenceName = target.Name;
                }
            }

            smMetaProp.OrderID = metaProperty.OrderID;
            // FormatString stays null when the system property is missing, while StringLen falls
            // back to 0.
            smMetaProp.FormatString = (string) ReadSystemPropertyValue(metaProperty, SystemStrings.FORMAT_STRING);
            smMetaProp.StringLen = (int) (ReadSystemPropertyValue(metaProperty, SystemStrings.STRING_LEN) ?? 0);

            SetIconOnSmartModel(smMetaProp, metaProperty);
            // Marked EXTENDED_DETAILS_SPECIFIED because category, list, unit, reference and format
            // data have been filled in beyond the raw overload's fields.
            smMetaProp.GradeOfSpecification = GradeOfSpecification.EXTENDED_DETAILS_SPECIFIED;
            return smMetaProp;
        }

        /// <summary>
        /// Converts a kernel object together with all its current property values. metaClass is
        /// stored as given, with no lookup. propertyDictionary maps property names to already built
        /// SMMetaProperty objects and is consulted only when metaClass is also supplied.
        /// </summary>
        public SMInstance CreateInstanceSmartModel(BaseClass content, SMMetaClass metaClass = null,
            Dictionary<string, SMMetaProperty> propertyDictionary = null)
        {
            var smInstance = CreateInstanceSmartModelWithoutProperties(content.UID, content.Namespace, content.Name,
                content.Description);
            smInstance.MetaClass = metaClass;
            var properties = content.Properties;
            if (properties != null)
            {
                // Properties is cast to List<BaseProperty>; any other collection type throws
                // InvalidCastException.
                foreach (var baseProperty in (List<BaseProperty>) properties)
                {
                    SMMetaProperty metaProp = null;
                    if (metaClass != null && propertyDictionary != null)
                    {
                        try
                        {
                            // Looks up by the property's Name. A name missing from the dictionary
                            // leaves metaProp null, which makes CreatePropertySmartModel build a
                            // meta property itself.
                            if (propertyDictionary.ContainsKey(baseProperty.Name))
                                metaProp = propertyDictionary[baseProperty.Name];
                        }
                        catch (Exception)
                        {
                        }
                    }
                    var smProperty = CreatePropertySmartModel(baseProperty, content, smInstance, metaProp);
                    smInstance.Properties.Add(smProperty);
                }
            }

            // The icon and the extended grade are set after all properties are in place, whether
            // or not the content had any properties.
            SetIconOnSmartModel(smInstance, content);
            smInstance.GradeOfSpecification = GradeOfSpecification.EXTENDED_DETAILS_SPECIFIED;
            return smInstance;
        }

        /// <summary>
        /// Does nothing when the model, the content or its DisplayData is null. Otherwise the icon
        /// is stored as the byte array from IconImageByteArray.
        /// </summary>
        protected void SetIconOnSmartModel(SMObject smartModel, BaseClass content)
        {
            if (smartModel != null && content != null && content.DisplayData != null)
            {
                smartModel.Icon = content.DisplayData.IconImageByteArray();
            }
        }

        /// <summary>
        /// Reads the scalar value by property name, then each indexed value from 0 to MaxIndex-1 by
        /// meta property name. Both go through the same conversion: MetaClass to SMMetaClass, other
        /// BaseClass to a property-less SMInstance, and Strm strings decoded from Base64. For
        /// example, MaxIndex 3 adds three IndexValues read at indices 0, 1 and 2.
        /// </summary>
        public SMProperty CreatePropertySmartModel(BaseProperty property, BaseClass realOwner,
            SMInstance owner = null, SMMetaProperty smp = null)
        {
            object propValue = null;
            // The TryGetValue result is not checked. A missing value leaves propValue null, and
            // null is stored as the property value.
            realOwner.TryGetValue(property.Name, out propValue);
            if (propValue is BaseClass)
            {
                var baseClass = (BaseClass) propValue;
                if (propValue is MetaClass)
                {
                    propValue = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel((MetaClass) baseClass);
                }
                else
                {
                    var smMetaClass = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(baseClass.MetaClass);
                    propValue = CommonAccess.SmartModelFactory.CreateInstanceSmartModelWithoutProperties(baseClass.UID,
                        baseClass.Namespace,
                        baseClass.Name, baseClass.Description, smMetaClass);
                }
            }
            else
            {
                // Stream values held as Base64 text become byte arrays; invalid Base64 makes
                // Convert throw FormatException.
                if (property.PropertyType == PropertyTypes.Strm && propValue is string)
                {
                    propValue = Convert.FromBase64String(propValue as string);
                }
            }

            // The property takes its meta property's UID and namespace but the property's own name
            // and description.
            var smProp = CreatePropertySmartModel(property.MetaProperty.UID, property.MetaProperty.Namespace,
                property.Name, property.Description, propValue, owner);
            var maxIndex = property.MaxIndex;
            // A MaxIndex of 0 or less adds no IndexValues, leaving only the scalar value.
            for (var i = 0; i < maxIndex; i++)
            {
                object value = null;
                realOwner.TryGetValue(property.MetaProperty.Name, i, out value);
                if (value is BaseClass)
                {
                    var baseClass = (BaseClass) value;
                    if (value is MetaClass)
                    {
                        value = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel((MetaClass) baseClass);
                    }
                    else
                    {
                        var smMetaClass = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(baseClass.MetaClass);
                        value = CommonAccess.SmartModelFactory.CreateInstanceSmartModelWithoutProperties(baseClass.UID,
                            baseClass.Namespace,
                            baseClass.Name, baseClass.Description, smMetaClass);
                    }
                }
                else
                {
                    if (property.PropertyType == PropertyTypes.Strm && value is string)
                    {
                        value = Convert.FromBase64String(value as string);
                    }
                }
                smProp.IndexValues.Add(value);
            }
            // A supplied meta property is attached as is; otherwise a new one is converted from
            // property.MetaProperty on every call.
            if (smp != null)
            {
                smProp.MetaProperty = smp;
            }
            else
            {
                // Walks up the InheritOwner chain from the owner's meta class until a class
                // declaring a meta property with that name is found. mc ends null when none
                // declares it.
                MetaClass mc = realOwner.MetaClass;
                MetaProperty mp = null;
                while (mc != null)
                {
                    mp = mc.MetaProperties.Find(mp1 => mp1.Name.Equals(property.MetaProperty.Name));
                    if (mp != null)
                    {
                        break;
                    }
                    mc = (MetaClass)mc.InheritOwner;
                }

                var smMetaClass = CreateMetaClassSmartModel(mc != null ? mc : realOwner.MetaClass);
                // The attached meta property is a fresh full conversion, so its selective list and
                // unit item are rebuilt for each property.
                var metaPropertyWithOnlyOwner = CreateMetaPropertySmartModel(property.MetaProperty);
                smProp.MetaProperty = metaPropertyWithOnlyOwner;
            }
            // Marked extended in both branches, since value, index values and meta property are
            // all set.
            smProp.GradeOfSpecification = GradeOfSpecification.EXTENDED_DETAILS_SPECIFIED;
            return smProp;
        }

        /// <summary>
        /// Converts the list and then each item, passing the new list as owner so each item gets
        /// DIRECT_DEPENDENCIES_SPECIFIED. IsSystemObject and the icon are copied only when the list
        /// is also a BaseClass.
        /// </summary>
        public SMSelectiveList CreateSelectiveListSmartModel(ISelectiveList selectiveList)
        {
            var smSl = CreateSelectiveListSmartModel(selectiveList.UID, selectiveList.Namespace, selectiveList.Name,
                selectiveList.Description,
                selectiveList.ItemValueType);
            if (selectiveList is BaseClass)
            {
                smSl.IsSystemObject = ((BaseClass)selectiveList).IsSystemObject;
            }
            foreach (var item in selectiveList.Items())
            {
                var smSlItem = CreateSelectiveItemSmartModel(item, smSl);
                smSl.SelectiveItems.Add(smSlItem);
            }
            smSl.GradeOfSpecification = GradeOfSpecification.EXTENDED_DETAILS_SPECIFIED;
            if (selectiveList is BaseClass)
            {
                SetIconOnSmartModel(smSl, (BaseClass)selectiveList);
            }
            return smSl;
        }

        /// <summary>
        /// Item values go through the same BaseClass conversion as the raw overload. The grade is
        /// raised only when an owning list is supplied.
        /// </summary>
        public SMSelectiveItem CreateSelectiveItemSmartModel(ISelectiveItem selectiveItem, SMSelectiveList smList = null)
        {
            var smSli = CreateSelectiveItemSmartModel(selectiveItem.UID,
                selectiveItem.Namespace,
                selectiveItem.Name,
                selectiveItem.Description,
                selectiveItem.Value, smList);
            if (smList != null)
            {
                smSli.GradeOfSpecification = GradeOfSpecification.DIRECT_DEPENDENCIES_SPECIFIED;
            }
            return smSli;
        }

        public SMUnit CreateUnitBaseSmartModel(Unit unit)
        {
            var smU = CreateUnitBaseSmartModel(unit.UID, unit.Namespace, unit.Name, unit.Description, unit.Symbol);
            SetIconOnSmartModel(smU, unit);
            return smU;
        }

        /// <summary>
        /// The kernel SIFactor and SIOffset become Factor and Offset. The grade is raised only when
        /// a unit base is given.
        /// </summary>
        public SMUnitItem CreateUnitItemSmartModel(UnitItem item, SMUnit unitBase = null)
        {
            var smUnitItem = CreateUnitItemSmartModel(item.UID, item.Namespace, item.Name, item.Description,
                item.SIFactor, item.SIOffset, item.Symbol, unitBase);
            if (unitBase != null)
                smUnitItem.GradeOfSpecification = GradeOfSpecification.DIRECT_DEPENDENCIES_SPECIFIED;

            return smUnitItem;
        }

        public SMQuery CreateQuerySmartModel(Query query, SMMetaClass filterMetaClass = null)
        {
            var smQ = CreateQuerySmartModel(query.UID, query.Namespace, query.Name, query.Description, filterMetaClass);
            SetIconOnSmartModel(smQ, query);
            return smQ;
        }

        /// <summary>
        /// Maps LogicalAnd to the AND/OR link text and Index to OrderID through the raw overload.
        /// The grade is raised only when an owning query is given.
        /// </summary>
        public SMQueryItem CreateQueryItemSmartModel(QueryItem queryItem, SMQuery smQuery = null)
        {
            var smQueryItem = CreateQueryItemSmartModel(queryItem.UID, queryItem.Namespace, queryItem.Name,
                queryItem.Description,
                queryItem.Operator, queryItem.LogicalAnd, queryItem.FilterValue, queryItem.Index, smQuery
                );
            if (smQuery != null)
                smQueryItem.GradeOfSpecification = GradeOfSpecification.DIRECT_DEPENDENCIES_SPECIFIED;

            return smQueryItem;
        }

        /// <summary>
        /// Classifications are built from MetaClass objects, copying IsSystemObject and the icon.
        /// The grade is raised only when a parent is given.
        /// </summary>
        public SMClassification CreateClassificationSmartModel(MetaClass classification,
            SMClassification parent = null)
        {
            var smClassification = CreateClassificationSmartModel(classification.UID, classification.Namespace,
                classification.Name, classification.Description, parent);
            smClassification.IsSystemObject = classification.IsSystemObject;
            SetIconOnSmartModel(smClassification, classification);
            if (parent != null)
            {
                smClassification.GradeOfSpecification = GradeOfSpecification.DIRECT_DEPENDENCIES_SPECIFIED;
            }
            return smClassification;
        }

        public SMWorkflow CreateWorkflowSmartModel(Workflow workflow)
        {
            var smWf = CreateWorkflowSmartModel(workflow.UID, workflow.Namespace, workflow.Name,
                workflow.Description, workflow.XAML);
            SetIconOnSmartModel(smWf, workflow);
            smWf.GradeOfSpecification = GradeOfSpecification.EXTENDED_DETAILS_SPECIFIED;
            return smWf;
        }

        /// <summary>
        /// Missing targets are built from the relationship's TargetTypeLeft and TargetTypeRight
        /// without parents, and targets that are passed in are used unchanged.
        /// </summary>
        public SMRelation CreateRelationSmartModel(Relationship relation, SMMetaClass leftTarget = null,
            SMMetaClass rightTarget = null)
        {
            if (leftTarget == null)
                leftTarget = CreateMetaClassSmartModel(relation.TargetTypeLeft, null);
            if (rightTarget == null)
                rightTarget = CreateMetaClassSmartModel(relation.TargetTypeRight, null);

            var smRelation = CreateRelationSmartModel(relation.UID, relation.Namespace, relation.Name, relation.Description,
                leftTarget, rightTarget);
            SetIconOnSmartModel(smRelation, relation);
            smRelation.GradeOfSpecification = GradeOfSpecification.DIRECT_DEPENDENCIES_SPECIFIED;
            return smRelation;
        }

        /// <summary>
        /// Any missing part is built in full. The owner becomes the left instance and the child the
        /// right, each with its converted meta class and all property values. A missing relation is
        /// converted from relationInstance.Relationship, which also builds both target meta
        /// classes.
        /// </summary>
        public SMRelationInstance CreateRelationInstanceSmartModel(RelationData relationInstance,
            SMInstance leftInstance = null, SMInstance rightInstance = null, SMRelation relation = null)
        {
            if (leftInstance == null)
            {
                var smMetaClass =
                    CreateMetaClassSmartModel(relationInstance.Owner.MetaClass);
                leftInstance = CreateInstanceSmartModel(relationInstance.Owner, smMetaClass);
            }
            if (rightInstance == null)
            {
                var smMetaClass =
                    CreateMetaClassSmartModel(relationInstance.Child.MetaClass);
                rightInstance = CreateInstanceSmartModel(relationInstance.Child, smMetaClass);
            }
            if (relation == null)
            {
                relation = CreateRelationSmartModel(relationInstance.Relationship);
            }

            var smRelIns = CreateRelationInstanceSmartModel(relationInstance.UID, relationInstance.Namespace,
                relationInstance.Name, relationInstance.Description,
                leftInstance, rightInstance, relation);
            smRelIns.GradeOfSpecification = GradeOfSpecification.DIRECT_DEPENDENCIES_SPECIFIED;
            return smRelIns;
        }

        /// <summary>
        /// Starts from the scoped model's data, then overwrites name, namespace, description and
        /// UBIKID with the scope object's own. The result carries the scope's identity, while
        /// SMObject still points at scopedModel.
        /// </summary>
        public SMScopedMetaClass CreateScopedMetaClassSmartModel(MetaClassScope scope, SMMetaClass scopedModel)
        {
            var scopeBaseClass = (BaseClass) scope;
            SMScopedMetaClass smScopedMetaClass = CreateScopedMetaClassSmartModel(scopedModel);
            smScopedMetaClass.Name = scopeBaseClass.Name;
            smScopedMetaClass.Namespace = scopeBaseClass.Namespace;
            smScopedMetaClass.Description = scopeBaseClass.Description;
            smScopedMetaClass.UBIKID = scopeBaseClass.UID;
            if (scope != null)
            {
                SetIconOnSmartModel(smScopedMetaClass, scope);
            }
            return smScopedMetaClass;
        }

        /// <summary>
        /// Same pattern as the scoped meta class: the query model is the base, and the scope object
        /// supplies identity and icon.
        /// </summary>
        public SMScopedQuery CreateScopedQuerySmartModel(QueryScope scope, SMQuery scopedModel)
        {
            var baseClass = (BaseClass) scope;
            SMScopedQuery smSQ = CreateScopedQuerySmartModel(scopedModel);
            smSQ.Name = baseClass.Name;
            smSQ.Namespace = baseClass.Namespace;
            smSQ.Description = baseClass.Description;
            smSQ.UBIKID = baseClass.UID;
            if (scope != null)
            {
                SetIconOnSmartModel(smSQ, scope);
            }

            return smSQ;
        }

        /// <summary>
        /// Identity comes from the relation data, and Priority and OrderID default to 0. Visibility
        /// combines the ACM visibility and lock status: Visible with a Client lock gives WRITABLE,
        /// Visible otherwise gives VISIBLE, and anything not Visible gives HIDDEN. For example,
        /// with both system properties missing the values are Visible and NONE, so the result is
        /// VISIBLE.
        /// </summary>
        public SMScopedMetaProperty CreateScopedMetaPropertySmartModel(RelationData instance, SMMetaProperty scopedModel,
            SMScopedMetaClass smc)
        {
            SMScopedMetaProperty smScopedMetaProperty = CreateScopedMetaPropertySmartModel(
                scopedModel, smc
                );
            smScopedMetaProperty.Name = instance.Name;
            smScopedMetaProperty.Namespace = instance.Namespace;
            smScopedMetaProperty.Description = instance.Description;
            smScopedMetaProperty.UBIKID = instance.UID;

            smScopedMetaProperty.Priority = (int)(ReadSystemPropertyValue(instance, SystemStrings.PRIORITY) ?? 0);
            smScopedMetaProperty.OrderID = (int)(ReadSystemPropertyValue(instance, SystemStrings.ORDER_ID) ?? 0);
            // A missing lock status counts as NONE, and a missing visibility counts as Visible.
            var lockStatus = (LockStatus)(ReadSystemPropertyValue(instance, SystemStrings.LOCK_STATUS) ?? LockStatus.NONE);
            var kernelVisibility = (ACMVisibility)(ReadSystemPropertyValue(instance, SystemStrings.ACM_VISIBILITY) ?? ACMVisibility.Visible);
            Models.Enum.ACMVisibility acmVisibility;
            if (kernelVisibility == ACMVisibility.Visible)
            {
                if (lockStatus == LockStatus.Client)
                {
                    acmVisibility = Models.Enum.ACMVisibility.WRITABLE;
                }
                else
                {
                    acmVisibility = Models.Enum.ACMVisibility.VISIBLE;
                }

            }
            else
            {
                acmVisibility = Models.Enum.ACMVisibility.HIDDEN;
            }

            // The model-side enum is turned into the stored status by GetSMACMStatus.
            smScopedMetaProperty.ACMStatus = acmVisibility.GetSMACMStatus();
            // The icon comes from the scoped meta property model, not from the relation data, and
            // is null without a model.
            smScopedMetaProperty.Icon = scopedModel != null ? scopedModel.Icon : null;
            smScopedMetaProperty.GradeOfSpecification = GradeOfSpecification.DIRECT_DEPENDENCIES_SPECIFIED;
            return smScopedMetaProperty;
        }

        /// <summary>
        /// Same identity override and the same lock-and-visibility mapping as the scoped meta
        /// property, but no icon is copied. With a null query item, the scope is not assigned.
        /// </summary>
        public SMScopedQueryItem CreateScopedQueryItemSmartModel(RelationData instance, SMQueryItem scopedModel,
            SMScopedQuery scope)
        {
            SMScopedQueryItem smScopedQueryItem = CreateScopedQueryItemSmartModel(
                scopedModel, scope);
            smScopedQueryItem.Name = instance.Name;
            smScopedQueryItem.Namespace = instance.Namespace;
            smScopedQueryItem.Description = instance.Description;
            smScopedQueryItem.UBIKID = instance.UID;
          
            smScopedQueryItem.Priority = (int)(ReadSystemPropertyValue(instance, SystemStrings.PRIORITY) ?? 0);
            smScopedQueryItem.OrderID = (int)(ReadSystemPropertyValue(instance, SystemStrings.ORDER_ID) ?? 0);
            var lockStatus = (LockStatus)(ReadSystemPropertyValue(instance, SystemStrings.LOCK_STATUS) ?? LockStatus.NONE);
            var kernelVisibility = (ACMVisibility)(ReadSystemPropertyValue(instance, SystemStrings.ACM_VISIBILITY) ?? ACMVisibility.Visible);
            Models.Enum.ACMVisibility acmVisibility;
            if (kernelVisibility == ACMVisibility.Visible)
            {
                if (lockStatus == LockStatus.Client)
                {
                    acmVisibility = Models.Enum.ACMVisibility.WRITABLE;
                }
                else
                {
                    acmVisibility = Models.Enum.ACMVisibility.VISIBLE;
                }

            }
            else
            {
                acmVisibility = Models.Enum.ACMVisibility.HIDDEN;
            }

            smScopedQueryItem.ACMStatus = acmVisibility.GetSMACMStatus();
            smScopedQueryItem.GradeOfSpecification = GradeOfSpecification.DIRECT_DEPENDENCIES_SPECIFIED;
            return smScopedQueryItem;
        }

        /// <summary>
        /// Returns null when the system property is absent, because the TryGetValue result is
        /// ignored. Callers turn that null into defaults with ??.
        /// </summary>
        protected object ReadSystemPropertyValue(BaseClass c, SystemStrings id)
        {
            object value = null;
            c.TryGetValue(id, out value);
            return value;
        }

        /// <summary>
        /// The kernel ExternalKey becomes ExternalID. The raw overload also back-links
        /// targetMetaClass to the new proxy model.
        /// </summary>
        public SMMetaProxy CreateMetaProxySmartModel(MetaProxy metaProxy, SMMetaClass targetMetaClass)
        {
            var id = metaProxy.UID;
            var nameSpace = metaProxy.Namespace;
            var name = metaProxy.Name;
            var descr = metaProxy.Description;
            var externalId = metaProxy.ExternalKey;
            var smMP = CreateMetaProxySmartModel(id, nameSpace, name, descr, externalId, targetMetaClass);
            SetIconOnSmartModel(smMP, metaProxy);
            return smMP;
        }

        /// <summary>
        /// Returns null unless info, its meta property and the relation data are all present. The
        /// id comes from the relation data, the naming from the meta property, and the export and
        /// import flags from the update mode.
        /// </summary>
        public SMMetaProxyProperty CreateMetaProxyPropertySmartModel(ProxyPropertyImportInformation info,
            RelationData rd, SMMetaProxy parent)
        {
            SMMetaProxyProperty retValue = null;
            if (info?.MetaProperty != null && rd != null)
            {
                var id = rd.UID;
                var nameSpace = info.MetaProperty.Namespace;
                var name = info.MetaProperty.Name;
                var descr = info.MetaProperty.Description;
                var mode = info.UpdateMode;
                var cyvivexPropertyName = info.TargetPropertyname;
                var externalID = info.ExternalID;
                var isPK = info.IsExternalPK;
                MetaProxy referenceTargetProxy = null;
                var export = ProxyUpdateModes.Both == mode || mode == ProxyUpdateModes.None;
                var import = ProxyUpdateModes.Both == mode || ProxyUpdateModes.Out == mode;

                // A reference target proxy is looked up only when importing as reference and the
                // meta property has a meta reference; its TargetMetaClass is cast to MetaProxy.
                if (info.ImportAsReference && info.MetaProperty.MetaReference != null)
                {
                    referenceTargetProxy = (MetaProxy)info.MetaProperty.MetaReference.TargetMetaClass;
                }

                SMMetaProxy target = null;
                // The target proxy model is built only when that proxy has a TargetType. Building
                // it also back-links the freshly converted SMMetaClass to the proxy model.
                if (referenceTargetProxy != null && referenceTargetProxy.TargetType != null)
                {
                    var smMetaClass = CreateMetaClassSmartModel(referenceTargetProxy.TargetType);
                    target = CreateMetaProxySmartModel(referenceTargetProxy, smMetaClass);
                }

                var type = SMPropertyTypes.GetInstance(info.MetaProperty.PropertyType);
                retValue = CreateMetaProxyPropertySmartModel(id, nameSpace, name, descr, cyvivexPropertyName, type,
                    externalID, isPK, export, import, target, parent);
                // The icon comes from the meta property, and the result is marked
                // DIRECT_DEPENDENCIES_SPECIFIED with its parent proxy attached.
                SetIconOnSmartModel(retValue, info.MetaProperty);
                retValue.GradeOfSpecification = GradeOfSpecification.DIRECT_DEPENDENCIES_SPECIFIED;
            }
            return retValue;
        }
    }
}
