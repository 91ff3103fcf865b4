// Stand-in for the CYVIVEX kernel (the host program this library talks to, which cannot be had here):
// the customizing attributes that mark the hooks of runtime classes, and the assemblers that write
// default source code for hooks, properties and meta properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using CYVIVEX.Kernel;

namespace CYVIVEX.Kernel.Attributes
{
    /// <summary>
    /// Marks a member of a runtime class as customizable (or explicitly not).
    /// </summary>
    public abstract class CYVIVEXCustomizingAttribute : Attribute
    {
        protected CYVIVEXCustomizingAttribute(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class EventCustomizing : CYVIVEXCustomizingAttribute
    {
        public EventCustomizing(bool value) : base(value)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class MethodCustomizing : CYVIVEXCustomizingAttribute
    {
        public MethodCustomizing(bool value) : base(value)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyCustomizing : CYVIVEXCustomizingAttribute
    {
        public PropertyCustomizing(bool value) : base(value)
        {
        }
    }
}

namespace CYVIVEX.Compiler.Assembler
{
    /// <summary>
    /// Writes the default override of a customizable property: it passes through to the base class.
    /// </summary>
    public class PropertyAssembler
    {
        private readonly PropertyInfo m_property;

        public PropertyAssembler(PropertyInfo property)
        {
            m_property = property;
        }

        public string DefaultCode()
        {
            MethodInfo accessor = m_property.GetMethod ?? m_property.SetMethod;
            var code = new StringBuilder();
            code.AppendLine(CodeText.Modifiers(accessor) + " " + CodeText.TypeName(m_property.PropertyType) + " " + m_property.Name);
            code.AppendLine("{");
            if (m_property.GetMethod != null)
            {
                code.AppendLine("    get { return base." + m_property.Name + "; }");
            }
            if (m_property.SetMethod != null)
            {
                code.AppendLine("    set { base." + m_property.Name + " = value; }");
            }
            code.AppendLine("}");
            return code.ToString();
        }
    }

    /// <summary>
    /// Writes the typed accessor property of a meta property.
    /// </summary>
    public class MetaPropertyAssembler
    {
        private readonly MetaProperty m_metaProperty;

        public MetaPropertyAssembler(MetaProperty metaProperty)
        {
            m_metaProperty = metaProperty;
        }

        public string AssembledCode()
        {
            string name = m_metaProperty.Name ?? "";
            string identifier = new string(name.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
            if (identifier.Length == 0 || char.IsDigit(identifier[0]))
            {
                identifier = "_" + identifier;
            }
            string type = ValueTypeName(m_metaProperty.PropertyType);
            string literal = "\"" + name.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            var code = new StringBuilder();
            code.AppendLine("public " + type + " " + identifier);
            code.AppendLine("{");
            code.AppendLine("    get");
            code.AppendLine("    {");
            code.AppendLine("        object value;");
            code.AppendLine("        TryGetValue(" + literal + ", out value);");
            code.AppendLine("        return (" + type + ")value;");
            code.AppendLine("    }");
            code.AppendLine("    set { SetValue(" + literal + ", value); }");
            code.AppendLine("}");
            return code.ToString();
        }

        private static string ValueTypeName(PropertyTypes type)
        {
            switch (type)
            {
                case PropertyTypes.Reference:
                    return "BaseClass";
                case PropertyTypes.Strm:
                case PropertyTypes.ptText:
                case PropertyTypes.ptLanguageString:
                    return "string";
                default:
                    return "object";
            }
        }
    }

    /// <summary>
    /// Source-code spelling of members and types.
    /// </summary>
    internal static class CodeText
    {
        private static readonly Dictionary<Type, string> s_keywords = new Dictionary<Type, string>
        {
            { typeof(void), "void" }, { typeof(object), "object" }, { typeof(string), "string" }, { typeof(bool), "bool" },
            { typeof(int), "int" }, { typeof(long), "long" }, { typeof(double), "double" }, { typeof(byte), "byte" },
        };

        public static string Modifiers(MethodInfo method)
        {
            string access = method.IsPublic ? "public" : method.IsFamilyOrAssembly ? "protected internal" : method.IsFamily ? "protected" : "internal";
            return access + (method.IsVirtual && !method.IsFinal ? " override" : "");
        }

        public static string TypeName(Type type)
        {
            string keyword;
            if (s_keywords.TryGetValue(type, out keyword))
            {
                return keyword;
            }
            if (type.IsByRef)
            {
                return TypeName(type.GetElementType());
            }
            if (type.IsArray)
            {
                return TypeName(type.GetElementType()) + "[]";
            }
            if (type.IsGenericType)
            {
                string name = type.Name.Substring(0, type.Name.IndexOf('`'));
                return name + "<" + string.Join(", ", type.GetGenericArguments().Select(TypeName)) + ">";
            }
            return type.Name;
        }
    }
}

namespace CYVIVEX.Compiler.ReflectionAssembler
{
    using CYVIVEX.Compiler.Assembler;

    /// <summary>
    /// Writes the default override of a customizable method or event hook: it calls the base implementation.
    /// </summary>
    public class MethodReflectionAssembler
    {
        private readonly MethodInfo m_method;

        public MethodReflectionAssembler(MethodInfo method)
        {
            m_method = method;
        }

        public string DefaultCode()
        {
            ParameterInfo[] parameters = m_method.GetParameters();
            string declaration = string.Join(", ", parameters.Select(p => (p.IsOut ? "out " : p.ParameterType.IsByRef ? "ref " : "") + CodeText.TypeName(p.ParameterType) + " " + p.Name));
            string arguments = string.Join(", ", parameters.Select(p => (p.IsOut ? "out " : p.ParameterType.IsByRef ? "ref " : "") + p.Name));
            string call = "base." + m_method.Name + "(" + arguments + ");";
            var code = new StringBuilder();
            code.AppendLine(CodeText.Modifiers(m_method) + " " + CodeText.TypeName(m_method.ReturnType) + " " + m_method.Name + "(" + declaration + ")");
            code.AppendLine("{");
            code.AppendLine("    " + (m_method.ReturnType == typeof(void) ? call : "return " + call));
            code.AppendLine("}");
            return code.ToString();
        }
    }

    /// <summary>
    /// Writes the default custom code section of a class.
    /// </summary>
    public static class ReflectionAssembler
    {
        public static string DefaultClassCode()
        {
            return "#region Custom Object Code" + Environment.NewLine + "#endregion" + Environment.NewLine;
        }
    }
}
