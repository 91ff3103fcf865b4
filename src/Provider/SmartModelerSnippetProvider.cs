/*
 * Moves customizable code between a MetaClass and an SMClassCode. GetClassCode reflects over the
 * class's runtime type for events, methods and properties whose customizing attribute is set, and
 * pairs each with generated default code and the custom code cut out of the class's own display
 * data. SetClassCode does the reverse: it wraps each snippet's custom code in //<Name> and
 * //</Name> marker comments, joins them into one text per category (event, method, property,
 * custom), stores the four texts on the class's display data and saves. The markers written by
 * SetClassCode are the ones MethodAnalyser searches for when reading back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using Microsoft.CSharp;
using System.CodeDom.Compiler;

using CYVIVEX.Kernel;
using CYVIVEX.Kernel.Attributes;
using CYVIVEX.Compiler.Assembler;
using CYVIVEX.Compiler.ReflectionAssembler;
using CYVIVEX.Display;

using CYVIVEX.SmartModelling.Common.Models.Code;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    static class SmartModelerSnippetProvider
    {
        /// <summary>
        /// The marker name for the single class-level custom snippet, used both when writing and
        /// when reading it back.
        /// </summary>
        private const string CUSTOM_CODE_TAG = "Custom Object Code";

        /// <summary>
        /// Fills the four snippet lists in turn; an exception in any of the four phases makes the
        /// whole call return null rather than a partly filled result.
        /// </summary>
        internal static SMClassCode GetClassCode(MetaClass metaClass)
        {
            SMClassCode classCode = new SMClassCode();

            try
            {
                List<MethodInfo> events = InternalGetEvents(metaClass);
                foreach (MethodInfo eventInfo in events)
                {
                    SMCodeSnippetEvent codeSnippetEvent = new SMCodeSnippetEvent();
                    codeSnippetEvent.Inheritance = metaClass.Inheritance?.NativeRuntimeTypeName;
                    codeSnippetEvent.DefaultCode = GetDefaultCode(eventInfo);
                    // Event snippets are read from the EventCode text, the others from MethodCode.
                    codeSnippetEvent.CustomCode = GetCustomCode(eventInfo, metaClass, true);
                    codeSnippetEvent.Name = eventInfo.Name;
                    codeSnippetEvent.Description = metaClass.Name;
                    // A snippet is added only when the list's Contains does not already report it.
                    if (!classCode.EventCodeList.Contains(codeSnippetEvent))
                        classCode.EventCodeList.Add(codeSnippetEvent);
                }
            }
            catch(Exception e) { return null; }

            try
            {
                // InternalGetMethods returns customizable properties and methods together, sorted
                // by name, and all of them go into MethodCodeList.
                var methods = InternalGetMethods(metaClass);
                foreach (MemberInfo methodInfo in methods)
                {
                    SMCodeSnippetMethod codeSnippetMethod = new SMCodeSnippetMethod();
                    codeSnippetMethod.Inheritance = metaClass.Inheritance?.NativeRuntimeTypeName;
                    // For a PropertyInfo this uses PropertyAssembler; for a MethodInfo,
                    // MethodReflectionAssembler.
                    codeSnippetMethod.DefaultCode = GetDefaultCode(methodInfo);
                    codeSnippetMethod.CustomCode = GetCustomCode(methodInfo, metaClass, false);
                    codeSnippetMethod.Name = methodInfo.Name;
                    codeSnippetMethod.Description = metaClass.Name;
                    if (!classCode.MethodCodeList.Contains(codeSnippetMethod))
                        classCode.MethodCodeList.Add(codeSnippetMethod);
                }
            }
            catch (Exception e) { return null; }

            try
            {
                // Own MetaProperties come first, then inherited ones flagged IsInherited; both
                // read their custom code from this class's own MetaPropertyCode text.
                foreach (MetaProperty property in metaClass.MetaProperties)
                {
                    SMCodeSnippetProperty codeSnippetProperty = new SMCodeSnippetProperty();
                    codeSnippetProperty.Inheritance = metaClass.Inheritance?.NativeRuntimeTypeName;
                    codeSnippetProperty.DefaultCode = GetDefaultCode(property);
                    codeSnippetProperty.CustomCode = GetCustomCode(property, metaClass);
                    codeSnippetProperty.Name = property.Name;
                    codeSnippetProperty.Description = metaClass.Name;
                    if (!classCode.PropertyCodeList.Contains(codeSnippetProperty))
                        classCode.PropertyCodeList.Add(codeSnippetProperty);
                }

                foreach (MetaProperty property in metaClass.InheritedMetaProperties)
                {
                    SMCodeSnippetProperty codeSnippetProperty = new SMCodeSnippetProperty();
                    codeSnippetProperty.IsInherited = true;
                    codeSnippetProperty.Inheritance = metaClass.Inheritance?.NativeRuntimeTypeName;
                    codeSnippetProperty.DefaultCode = GetDefaultCode(property);
                    codeSnippetProperty.CustomCode = GetCustomCode(property, metaClass);
                    codeSnippetProperty.Name = property.Name;
                    codeSnippetProperty.Description = metaClass.Name;
                    if (!classCode.PropertyCodeList.Contains(codeSnippetProperty))
                        classCode.PropertyCodeList.Add(codeSnippetProperty);
                }
            }
            catch (Exception e) { return null; }

            try
            {
                // Each class yields one custom snippet, keyed by CUSTOM_CODE_TAG.
                SMCodeSnippetCustom codeSnippetCustom = new SMCodeSnippetCustom();
                codeSnippetCustom.Inheritance = metaClass.Inheritance?.NativeRuntimeTypeName;
                codeSnippetCustom.DefaultCode = GetDefaultClassCode(metaClass);
                codeSnippetCustom.CustomCode = GetCustomCode(metaClass);
                codeSnippetCustom.Name = CUSTOM_CODE_TAG;
                codeSnippetCustom.Description = metaClass.Name;
                if (!classCode.CustomCodeList.Contains(codeSnippetCustom))
                    classCode.CustomCodeList.Add(codeSnippetCustom);
            }
            catch (Exception e) { return null; }

            return classCode;
        }

        /// <summary>
        /// A null code object leaves all four builders empty, so empty texts are stored. Snippets
        /// with null CustomCode are left out, while an empty string still produces a marker pair.
        /// Example: event "OnSave" with code "x" becomes the lines //&lt;OnSave&gt;, x,
        /// //&lt;/OnSave&gt;.
        /// </summary>
        internal static void SetClassCode(MetaClass mc, SMClassCode code)
        {
            StringBuilder eventCode = new StringBuilder();
            StringBuilder customCode = new StringBuilder();
            StringBuilder propertyCode = new StringBuilder();
            StringBuilder methodCode = new StringBuilder();

            if (code != null)
            {
                foreach (var eventSnippet in code.EventCodeList)
                {
                    if (eventSnippet.CustomCode != null)
                    {
                        eventCode.AppendLine(GetMethodOpenTag(eventSnippet.Name));
                        eventCode.AppendLine(eventSnippet.CustomCode);
                        eventCode.AppendLine(GetMethodCloseTag(eventSnippet.Name));
                    }
                }
                foreach (var methodSnippet in code.MethodCodeList)
                {
                    if (methodSnippet.CustomCode != null)
                    {
                        methodCode.AppendLine(GetMethodOpenTag(methodSnippet.Name));
                        methodCode.AppendLine(methodSnippet.CustomCode);
                        methodCode.AppendLine(GetMethodCloseTag(methodSnippet.Name));
                    }
                }
                foreach (var propertySnippet in code.PropertyCodeList)
                {
                    if (propertySnippet.CustomCode != null)
                    {
                        propertyCode.AppendLine(GetMethodOpenTag(propertySnippet.Name));
                        propertyCode.AppendLine(propertySnippet.CustomCode);
                        propertyCode.AppendLine(GetMethodCloseTag(propertySnippet.Name));
                    }
                }
                foreach (var customSnippet in code.CustomCodeList)
                {
                    if (customSnippet.CustomCode != null)
                    {
                        // Every custom snippet uses the same marker name, so reading back returns
                        // only the first block.
                        customCode.AppendLine(GetMethodOpenTag(CUSTOM_CODE_TAG));
                        customCode.AppendLine(customSnippet.CustomCode);
                        customCode.AppendLine(GetMethodCloseTag(CUSTOM_CODE_TAG));
                    }
                }
            }

            // When the class has no own display data, a new one is created from its default
            // display meta class, named "DDO_" plus the class name, in the class's namespace, and
            // assigned as its own.
            DisplayDataMetaClass ddmc = mc.OwnDisplayData;

            if (ddmc == null)
            {
                MetaClass initialDisplayClass = mc.DefaultDisplayObjectMetaClass;
                if (initialDisplayClass != null)
                {
                    //Create own ddo
                    ddmc = initialDisplayClass.CreateNewInstance() as DisplayDataMetaClass;
                    ddmc.Name = "DDO_" + mc.Name;
                    ddmc.Namespace = mc.Namespace;
                    mc.OwnDisplayData = ddmc;
                }
            }

            // The texts go to DisplayData and are saved before the class itself is saved.
            if (mc.DisplayData != null)
            {
                mc.DisplayData.EventCode = eventCode != null ? eventCode.ToString() : null;
                mc.DisplayData.MethodCode = methodCode != null ? methodCode.ToString() : null;
                mc.DisplayData.MetaPropertyCode = propertyCode != null ? propertyCode.ToString() : null;
                mc.DisplayData.CustomCode = customCode != null ? customCode.ToString() : null;
                mc.DisplayData.Save();
            }

            mc.Save();
        }

        /// <summary>
        /// Reads only the class's own display data: null when the class or its own display data is
        /// missing, otherwise the marked block or an empty string when the text is null or has no
        /// markers.
        /// </summary>
        private static string GetCustomCode(MemberInfo member, MetaClass metaClass, bool isEventCode)
        {
            if (metaClass != null)
            {
                DisplayDataMetaClass ddmc = metaClass.OwnDisplayData;
                if (ddmc != null)
                {
                    string code = isEventCode ? ddmc.EventCode : ddmc.MethodCode;
                    return MethodAnalyser(code, member.Name);
                }
            }

            return null;
        }

        private static string GetCustomCode(MetaProperty metaProperty, MetaClass metaClass)
        {
            if (metaClass != null)
            {
                DisplayDataMetaClass ddmc = metaClass.OwnDisplayData;
                if (ddmc != null)
                {
                    return MethodAnalyser(ddmc.MetaPropertyCode, metaProperty.Name);
                }
            }

            return null;
        }

        private static string GetCustomCode(MetaClass metaClass)
        {
            if (metaClass != null)
            {
                DisplayDataMetaClass ddmc = metaClass.OwnDisplayData;
                if (ddmc != null)
                {
                    return MethodAnalyser(ddmc.CustomCode, CUSTOM_CODE_TAG);
                }
            }

            return null;
        }

        /// <summary>
        /// Produces generated code for methods and properties; any other member kind gives null.
        /// </summary>
        private static string GetDefaultCode(MemberInfo member)
        {
            if (member is MethodInfo)
            {
                MethodReflectionAssembler ra = new MethodReflectionAssembler(member as MethodInfo);
                return ra.DefaultCode();
            }
            else if (member is PropertyInfo)
            {
                PropertyAssembler pa = new PropertyAssembler(member as PropertyInfo);
                return pa.DefaultCode();
            }

            return null;
        }

        /// <summary>
        /// Default code for a MetaProperty comes from MetaPropertyAssembler's assembled output.
        /// </summary>
        private static string GetDefaultCode(MetaProperty metaProperty)
        {
            MetaPropertyAssembler pa = new MetaPropertyAssembler(metaProperty);
            return pa.AssembledCode();
        }

        private static string GetDefaultClassCode(MetaClass metaClass)
        {
            return CYVIVEX.Compiler.ReflectionAssembler.ReflectionAssembler.DefaultClassCode();
        }

        /// <summary>
        /// Builds the closing marker, for example "OnSave" gives "//&lt;/OnSave&gt;".
        /// </summary>
        private static string GetMethodCloseTag(string tagName)
        {
            return "//</" + tagName + ">";
        }

        private static string GetMethodCloseTag(MethodInfo method)
        {
            return GetMethodCloseTag(method.Name);
        }

        private static string GetMethodOpenTag(MethodInfo method)
        {
            return GetMethodOpenTag(method.Name);
        }

        /// <summary>
        /// Builds the opening marker, for example "OnSave" gives "//&lt;OnSave&gt;".
        /// </summary>
        private static string GetMethodOpenTag(string tagName)
        {
            return "//<" + tagName + ">";
        }

        /// <summary>
        /// Returns "" for null text. The start skips the opening marker plus one character, the
        /// line break from AppendLine. Example: for "//&lt;A&gt;\nx\n//&lt;/A&gt;" the marker is 5
        /// chars at index 0, so start is 6; the close marker is at 8, Substring(6, 2) is "x\n" and
        /// Trim gives "x". The first occurrence of each marker is used.
        /// </summary>
        private static string MethodAnalyser(string code, string tagName)
        {
            if (code == null)
                return "";
            int start = code.IndexOf(GetMethodOpenTag(tagName)) + (GetMethodOpenTag(tagName).Count() + 1);
            int end = code.IndexOf(GetMethodCloseTag(tagName));
            if (start >= 0 && end >= 0)
            {
                string snippet = code.Substring(start, end - start);
                return snippet.Trim();
            }
            else return "";
        }

        /// <summary>
        /// Uses the runtime type, falling back to the system runtime type; only non-public instance
        /// methods are checked, and the result is sorted by name with string.CompareTo, which is
        /// culture-sensitive.
        /// </summary>
        private static List<MethodInfo> InternalGetEvents(MetaClass currentObject)
        {
            List<MethodInfo> eventList = new List<MethodInfo>();
            if (currentObject != null)
            {
                Type t = currentObject.GetRuntimeType();
                if (t == null)
                {
                    t = currentObject.GetSystemRuntimeType();
                }
                if (t != null)
                {
                    foreach (MethodInfo eventDec in t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
                    {
                        if (IsCustomizableEvent(eventDec))
                        {
                            eventList.Add(eventDec);
                        }
                    }
                }
                eventList.Sort(delegate(MethodInfo p1, MethodInfo p2) { return p1.Name.CompareTo(p2.Name); });
            }
            return eventList;
        }

        /// <summary>
        /// Checks public and non-public instance properties first, then methods, and sorts the
        /// combined list by name, so properties and methods are interleaved.
        /// </summary>
        private static List<MemberInfo> InternalGetMethods(MetaClass currentObject)
        {
            List<MemberInfo> methodList = new List<MemberInfo>();
            if (currentObject != null)
            {
                Type t = currentObject.GetRuntimeType();
                if (t == null)
                {
                    t = currentObject.GetSystemRuntimeType();
                }
                if (t != null)
                {
                    foreach (PropertyInfo property in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (IsCustomizableProperty(property))
                        {
                            methodList.Add(property);
                        }
                    }

                    foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (IsCustomizableMethod(method))
                        {
                            methodList.Add(method);
                        }
                    }
                }
                methodList.Sort(delegate(MemberInfo p1, MemberInfo p2) { return p1.Name.CompareTo(p2.Name); });
            }
            return methodList;
        }

        /// <summary>
        /// The first EventCustomizing attribute decides through its Value; a method without one is
        /// not customizable.
        /// </summary>
        private static bool IsCustomizableEvent(MethodInfo method)
        {
            Attribute[] attributes = Attribute.GetCustomAttributes(method);
            foreach (Attribute att in attributes)
            {
                if (att is EventCustomizing)
                {
                    return ((CYVIVEXCustomizingAttribute)att).Value;
                }
            }
            return false;
        }

        /// <summary>
        /// Same rule as for events, using MethodCustomizing.
        /// </summary>
        private static bool IsCustomizableMethod(MethodInfo method)
        {
            Attribute[] attributes = Attribute.GetCustomAttributes(method);
            foreach (Attribute att in attributes)
            {
                if (att is MethodCustomizing)
                {
                    return ((MethodCustomizing)att).Value;
                }
            }
            return false;
        }

        /// <summary>
        /// Same rule, using PropertyCustomizing on the property.
        /// </summary>
        private static bool IsCustomizableProperty(PropertyInfo property)
        {
            Attribute[] attributes = Attribute.GetCustomAttributes(property);
            foreach (Attribute att in attributes)
            {
                if (att is PropertyCustomizing)
                {
                    return ((PropertyCustomizing)att).Value;
                }
            }
            return false;
        }
    }
}
