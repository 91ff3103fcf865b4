// Stand-in for the CYVIVEX kernel (the host program this library talks to, which cannot be had here):
// content objects: the runtime class of content, queries, units, workflows and selective lists.
using System;
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.Content;
using CYVIVEX.Kernel.Attributes;

namespace CYVIVEX.Content
{
    using CYVIVEX.Kernel;

    /// <summary>
    /// The runtime class of content objects. Customized code of a class may implement its hooks.
    /// </summary>
    public class ContentClass : RelationalObject
    {
        /// <summary>
        /// Event hook: called before the object is committed.
        /// </summary>
        [EventCustomizing(true)]
        protected override void OnSaving()
        {
            base.OnSaving();
        }

        /// <summary>
        /// Method hook: the text the object is shown with.
        /// </summary>
        [MethodCustomizing(true)]
        public virtual string DisplayText()
        {
            return Name;
        }
    }
}

namespace CYVIVEX.Kernel
{
    public class Query : ContentClass
    {
        private const string FILTERCLASS = "FILTERCLASS";

        public MetaClass FilterClass
        {
            get { return GetLinkedObject(FILTERCLASS) as MetaClass; }
            set { SetLinkedObject(FILTERCLASS, value); }
        }

        public CYVIVEXClassList<QueryItem> QueryItems()
        {
            return new CYVIVEXClassList<QueryItem>(RelatesTo(SystemObjects.RELQUERYITEM).OfType<QueryItem>());
        }
    }

    public class QueryItem : ContentClass
    {
        private const string OPERATOR = "OPERATOR";
        private const string LOGICALAND = "LOGICALAND";
        private const string FILTERVALUE = "FILTERVALUE";
        private const string INDEX = "INDEX";

        public string Operator
        {
            get { return GetValue<string>(OPERATOR, null); }
            set { SetStoredValue(OPERATOR, value); }
        }

        public bool LogicalAnd
        {
            get { return GetValue(LOGICALAND, false); }
            set { SetStoredValue(LOGICALAND, value); }
        }

        public object FilterValue
        {
            get { return GetStoredValue(FILTERVALUE); }
            set { SetStoredValue(FILTERVALUE, value); }
        }

        public int Index
        {
            get { return GetValue(INDEX, 0); }
            set { SetStoredValue(INDEX, value); }
        }
    }

    public class Unit : ContentClass
    {
        private const string SYMBOL = "SYMBOL";

        public string Symbol
        {
            get { return GetValue<string>(SYMBOL, null); }
            set { SetStoredValue(SYMBOL, value); }
        }

        /// <summary>
        /// The unit items whose system property Unit links to this unit.
        /// </summary>
        public CYVIVEXClassList<UnitItem> UnitItems
        {
            get { return new CYVIVEXClassList<UnitItem>(Environment.LiveObjects().OfType<UnitItem>().Where(i => i.SIUnit == this)); }
        }
    }

    public class UnitItem : ContentClass
    {
        private const string SIFACTOR = "SIFACTOR";
        private const string SIOFFSET = "SIOFFSET";
        private const string SYMBOL = "SYMBOL";

        public double SIFactor
        {
            get { return GetValue(SIFACTOR, 0.0); }
            set { SetStoredValue(SIFACTOR, value); }
        }

        public double SIOffset
        {
            get { return GetValue(SIOFFSET, 0.0); }
            set { SetStoredValue(SIOFFSET, value); }
        }

        public string Symbol
        {
            get { return GetValue<string>(SYMBOL, null); }
            set { SetStoredValue(SYMBOL, value); }
        }

        /// <summary>
        /// The unit linked by the system property Unit.
        /// </summary>
        public Unit SIUnit
        {
            get { return GetLinkedObject(Environment.SystemStringName(SystemStrings.Unit)) as Unit; }
        }
    }

    public class Workflow : ContentClass
    {
        private const string XAMLTEXT = "XAML";

        public string XAML
        {
            get { return GetValue<string>(XAMLTEXT, null); }
            set { SetStoredValue(XAMLTEXT, value); }
        }
    }

    public interface ISelectiveItem
    {
        Guid UID { get; }

        string Name { get; }

        string Namespace { get; }

        string Description { get; }

        object Value { get; }
    }

    public interface ISelectiveList
    {
        Guid UID { get; }

        string Name { get; }

        string Namespace { get; }

        string Description { get; }

        PropertyTypes ItemValueType { get; }

        List<ISelectiveItem> Items();
    }

    /// <summary>
    /// A list of selectable values; its items are related to it.
    /// </summary>
    public class SelectiveList : ContentClass, ISelectiveList
    {
        private const string TYPE = "TYPE";

        /// <summary>
        /// Value type of the items, as the number of a <see cref="PropertyTypes"/> value.
        /// </summary>
        public int Type
        {
            get { return GetValue(TYPE, (int)PropertyTypes.Value); }
            set { SetStoredValue(TYPE, value); }
        }

        public PropertyTypes ItemValueType
        {
            get { return (PropertyTypes)Type; }
        }

        public List<ISelectiveItem> Items()
        {
            return RelatesTo(SystemObjects.R_SelectiveListHasItems).OfType<ISelectiveItem>().ToList();
        }
    }

    /// <summary>
    /// A selective list of the system.
    /// </summary>
    public class SystemSelectiveList : SelectiveList
    {
    }

    public class SelectiveItem : ContentClass, ISelectiveItem
    {
        private const string VALUE = "VALUE";

        public object Value
        {
            get { return GetStoredValue(VALUE); }
            set { SetStoredValue(VALUE, value); }
        }
    }
}
