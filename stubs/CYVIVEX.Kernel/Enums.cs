// Stand-in for the CYVIVEX kernel (the host program this library talks to, which cannot be had here):
// the enumerations the library uses. Names that the library uses for one datum under several spellings
// share one numeric value, so that what one caller writes another reads.

namespace CYVIVEX.Kernel
{
    /// <summary>
    /// Ids of the system objects (meta classes and relationships) every environment provides.
    /// Ids with equal values denote the same object.
    /// </summary>
    public enum SystemObjects
    {
        // meta classes
        BASECLASS = 1,
        META_CLASS = 2,
        OID_Types = META_CLASS,
        DESIGN_META_CLASS = 3,
        META_PROXY = 4,
        OID_MetaProxyObject = META_PROXY,
        META_PROXY_BASE = 5,
        META_PROPERTY = 6,
        CLASS_METAPROPERTY = META_PROPERTY,
        MC___METAPROPERTY = META_PROPERTY,
        OID_Properties = META_PROPERTY,
        DESIGN_META_PROPERTY = 7,
        OID_ProxyProperty = 8,
        RELATIONSHIP = 9,
        MC___RELATION = RELATIONSHIP,
        COMBINING_RELATION = 10,
        CONTEXT = 11,
        APPLICATION = 12,
        CLASS_APPLICATIONCONTEXT = APPLICATION,
        VIEW = 13,
        MC___METACLASS__RELATIONVIEWITEM = 14,
        MC___METACLASS__REFERENCEVIEWITEM = 15,
        METACLASS_SCOPE = 16,
        QUERY_SCOPE = 17,
        QUERY = 18,
        QUERY_ITEM = 19,
        REFERENCE = 20,
        MC___REFERENCE = REFERENCE,
        SELECTIVE_LIST = 21,
        SelectiveListItem = 22,
        UNIT = 23,
        UnitItems = 24,
        WORKFLOW = 25,
        MC___EDTON_ANYTOANY = 26,

        // relationships
        OID_Types_Properties = 100,
        RELATIONSHIP_METACLASS2METAPROPERTIES = OID_Types_Properties,
        R_MetaClassHasProperties = OID_Types_Properties,
        PARENT_CHILD_RELATION = OID_Types_Properties,
        MetaProperty = 101,
        SCOPEMETAPROPERTY_RELATIONSHIP = MetaProperty,
        ContextScope = 102,
        MC___RELATION__CONTEXT_CONTEXTSCOPE = ContextScope,
        ContextClassificationInterfaceScope = 103,
        scopedQuery2MetaProperty = 104,
        RELPROPERTIES = 105,
        OID_ProxyProperties_MetaProxy = RELPROPERTIES,
        RELQUERYITEM = 106,
        R_SelectiveListHasItems = 107,
        RELATIONSHIP_APPLICATIONCONTEXT2COMMONCONTEXTLISTSOURCE = 108,
        MC___RELATION__CONTEXTSCOPE_INFRASTRUCTURE_OBJECT = 109,
        MC___RELATION__CONTEXTSCOPE_INFRASTRUCTURE_QUERY = 110,
        MC___RELATION__RIGIDVIEW_IMPLEMENTS_VIEWITEM = 111,
        MC___RELATION__RIGIDVIEW_LOGICALROOT_OBJECT = 112,
        MC___RELATION__RIGIDVIEW_ROOTQUERY_QUERY = 113,
    }

    /// <summary>
    /// Ids of the system properties. Ids with equal values denote the same stored value.
    /// </summary>
    public enum SystemStrings
    {
        ORDER_ID = 1,
        ORDERID = ORDER_ID,
        OID_PropertyOrder = ORDER_ID,
        PropertiesObject_OrderID = ORDER_ID,
        sortOrder = ORDER_ID,
        CHANGE_LOG = 2,
        CHANGELOGACTIVE = CHANGE_LOG,
        OID_MetaProperty_ChangeLogActive = CHANGE_LOG,
        PRIORITY = 3,
        CYVIVEX_Propriete_Priorite = PRIORITY,
        smPriority = PRIORITY,
        LOCK_STATUS = 4,
        LOCKSTATUS_ATTRIBUTE = LOCK_STATUS,
        isReadOnly = LOCK_STATUS,
        ACM_VISIBILITY = 5,
        CYVIVEX_ACM_VISIBILITY = ACM_VISIBILITY,
        visibility = ACM_VISIBILITY,
        isSaveable = 6,
        FORMAT_STRING = 7,
        FormatString = FORMAT_STRING,
        STRING_LEN = 8,
        StringLen = STRING_LEN,
        MultiLanguage = 9,
        OID_MetaProperty_MultilanguageProperty = MultiLanguage,
        SelectiveList = 10,
        Category = 11,
        Unit = 12,
        Value = 13,
        OID_ProxyUpdateModes = 14,
        OID_PropertyPerformUpdate = 15,
        L_RELATION_TO_META_CLASS_LEFT = 16,
        LINKOBJ___RELATION__TARGETTYPELEFT = L_RELATION_TO_META_CLASS_LEFT,
        LNKREFERENCEDLEFT = L_RELATION_TO_META_CLASS_LEFT,
        L_RELATION_TO_META_CLASS_RIGHT = 17,
        LINKOBJ___RELATION__TARGETTYPERIGHT = L_RELATION_TO_META_CLASS_RIGHT,
        LNKREFERENCEDRIGHT = L_RELATION_TO_META_CLASS_RIGHT,
        L_RELATION_TO_RELATIONDATAMETACLASS = 18,
        LINKOBJ___RELATION__RELATIONCARDINALITY = 19,
    }

    public enum PropertyTypes
    {
        Value = 0,
        Unit = 1,
        Strm = 2,
        ptLanguageString = 3,
        ptText = 4,
        ProxiedType = 5,
        Reference = 6,
    }

    /// <summary>
    /// Operators of query search items (the library only uses the type).
    /// </summary>
    public enum QuerySearchItemOperator
    {
    }

    public enum MetaClassTypes
    {
        STRUCTURE = 0,
        ABSTRACT_CLASS = 1,
        CLASSIFICATION = 2,
        Predefined = 3,
    }

    /// <summary>
    /// Lock state of a scoped member: not locked, or writable by the client.
    /// </summary>
    public enum LockStatus
    {
        NONE = 0,
        LOCKNOSTATUS = NONE,
        NOT_LOCKED = NONE,
        Client = 1,
        LOCKWRITESTATUS = Client,
        READ_ONLY = Client,
    }
}

namespace CYVIVEX.Content.ACM
{
    public enum ACMVisibility
    {
        Visible = 0,
        VISIBLE = Visible,
        HIDDEN = 1,
    }

    public enum ACMDeleteConfiguration
    {
        NotAllowed = 0,
        RemoveFromOwner = 1,
        Allowed = 2,
    }

    public enum ACMStatus
    {
        None = 0,
    }
}

namespace CYVIVEX.Interface
{
    /// <summary>
    /// Direction in which a proxy property is exchanged. Both = ImportExport, None = Export, Out = Import.
    /// </summary>
    public enum ProxyUpdateModes
    {
        Both = 0,
        ImportExport = Both,
        None = 1,
        Export = None,
        Out = 2,
        Import = Out,
    }
}
