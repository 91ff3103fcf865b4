/*
 * Stores a generated default code body next to an optional user-edited version and keeps a flag
 * telling whether the edit really differs from the default. Setting either DefaultCode or
 * CustomCode recomputes IsOverridden, so the flag stays right whichever of the two is assigned
 * last, including when the serializer sets them. The four empty subclasses give each snippet kind
 * its own type for the typed lists of the class code.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.SmartModelling.CompilerModels;
using CYVIVEX.SmartModelling.Kernel.Compiler;

namespace CYVIVEX.SmartModelling.Common.Models.Code
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMCodeSnippet<T> : SMObject, ISMCodeSnippet
        where T : SMObject
    {
        string m_defaultCode;
        string m_customCode;
        bool m_isOverridden;
        bool m_isInherited;

        public string Inheritance { get; set; }

        [DataMember]
        public string DefaultCode
        {
            get
            {
                return m_defaultCode;
            }
            set
            {
                m_defaultCode = value;
                // Re-assigning the current custom code reruns its setter, so IsOverridden is
                // recomputed against the new default.
                CustomCode = m_customCode;
            }
        }

        [DataMember]
        public string CustomCode
        {
            get
            {
                return m_customCode;
            }
            set
            {
                m_customCode = value;
                // Whitespace at either end is ignored. A default of "return 1;" with a custom of "
                // return 1; " gives false. A null or empty custom gives false. Any non-empty
                // custom with a null default gives true.
                IsOverridden =
                    !string.IsNullOrEmpty(m_customCode)
                    && (m_customCode.Trim() != m_defaultCode?.Trim());
            }
        }

        public bool IsOverridden
        {
            get
            {
                return m_isOverridden;
            }
            set
            {
                m_isOverridden = value;
            }
        }

        public bool IsInherited
        {
            get
            {
                return m_isInherited;
            }
            set
            {
                m_isInherited = value;
            }
        }

        /// <summary>
        /// Snippets compare by Name and Description only, so two snippets holding different code
        /// can still be equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ISMCodeSnippet)
                return this.Name == ((ISMCodeSnippet)obj).Name && this.Description == ((ISMCodeSnippet)obj).Description;

            return false;
        }

        static string GetMethodOpenTag(MethodInfo method)
        {
            return GetMethodOpenTag(method.Name);
        }

        static string GetMethodOpenTag(string tagName)
        {
            // For the tag name "Init" the open tag is "//<Init>" and the close tag is "//</Init>".
            return "//<" + tagName + ">";
        }

        static string GetMethodCloseTag(string tagName)
        {
            return "//</" + tagName + ">";
        }

        static string GetMethodCloseTag(MethodInfo method)
        {
            return GetMethodCloseTag(method.Name);
        }

    }

    [Serializable]
    [DataContract(IsReference = true)]
    public class SMCodeSnippetCustom : SMCodeSnippet<SMMetaClass>
    {

    }

    [Serializable]
    [DataContract(IsReference = true)]
    public class SMCodeSnippetEvent : SMCodeSnippet<SMMetaClass>
    {

    }

    [Serializable]
    [DataContract(IsReference = true)]
    public class SMCodeSnippetMethod : SMCodeSnippet<SMMetaClass>
    {

    }

    [Serializable]
    [DataContract(IsReference = true)]
    public class SMCodeSnippetProperty : SMCodeSnippet<SMMetaClass>
    {
    }
}
