/*
 * Holds the generated code of one class as four snippet lists (events, methods, properties,
 * custom) and reports whether any of them was edited away from its default. Each list property
 * recreates an empty collection when its backing field is null, so callers never need a null
 * check, even after deserialization, which does not run field initializers.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Models.Code
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMClassCode
    {
        SMCollection<SMCodeSnippetEvent> m_eventCodeList = new SMCollection<SMCodeSnippetEvent>();
        SMCollection<SMCodeSnippetMethod> m_methodCodeList = new SMCollection<SMCodeSnippetMethod>();
        SMCollection<SMCodeSnippetProperty> m_propertyCodeList = new SMCollection<SMCodeSnippetProperty>();
        SMCollection<SMCodeSnippetCustom> m_customCodeList = new SMCollection<SMCodeSnippetCustom>();

        /// <summary>
        /// Only event, property and method snippets are checked, so entries in CustomCodeList never
        /// make this true. Each snippet sets IsOverridden itself when its custom code differs from
        /// its default.
        /// </summary>
        public bool HasCustomCode() {
            return EventCodeList.Any(a => a.IsOverridden) || PropertyCodeList.Any(a => a.IsOverridden) || MethodCodeList.Any(a => a.IsOverridden);
        }

        /// <summary>
        /// Name and InheritName carry no DataMember attribute, so data-contract serialization
        /// leaves them out.
        /// </summary>
        public string Name { get; set; }
        public string InheritName { get; set; }

        [DataMember]
        public SMCollection<SMCodeSnippetEvent> EventCodeList
        {
            get { return m_eventCodeList ?? (m_eventCodeList = new SMCollection<SMCodeSnippetEvent>()); }
            set { m_eventCodeList = value; }
        }

        [DataMember]
        public SMCollection<SMCodeSnippetMethod> MethodCodeList
        {
            get { return m_methodCodeList ?? (m_methodCodeList = new SMCollection<SMCodeSnippetMethod>()); }
            set { m_methodCodeList = value; }
        }

        [DataMember]
        public SMCollection<SMCodeSnippetProperty> PropertyCodeList
        {
            get { return m_propertyCodeList ?? (m_propertyCodeList = new SMCollection<SMCodeSnippetProperty>()); }
            set { m_propertyCodeList = value; }
        }

        [DataMember]
        public SMCollection<SMCodeSnippetCustom> CustomCodeList
        {
            get { return m_customCodeList ?? (m_customCodeList = new SMCollection<SMCodeSnippetCustom>()); }
            set { m_customCodeList = value; }
        }
    }
}
