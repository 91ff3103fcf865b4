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
        bool m_isOverriden;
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
                IsOverridden =
                    !string.IsNullOrEmpty(m_customCode)
                    && (m_customCode.Trim() != m_defaultCode?.Trim());
            }
        }

        public bool IsOverridden
        {
            get
            {
                return m_isOverriden;
            }
            set
            {
                m_isOverriden = value;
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

        public override bool Equals(object obj)
        {
            if (obj is ISMCodeSnippet)
                return this.Name == ((ISMCodeSnippet)obj).Name && this.Description == ((ISMCodeSnippet)obj).Description;

            return false;
        }

        static string GetMethodOpenTag(MethodInfo mtinfo)
        {
            return GetMethodOpenTag(mtinfo.Name);
        }

        static string GetMethodOpenTag(string mtname)
        {
            return "//<" + mtname + ">";
        }

        static string GetMethodCloseTag(string mtname)
        {
            return "//</" + mtname + ">";
        }

        static string GetMethodCloseTag(MethodInfo mtinfo)
        {
            return GetMethodCloseTag(mtinfo.Name);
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
