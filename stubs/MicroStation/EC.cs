// Stand-in for MicroStation (not MicroStation itself): the EC schema and instance types that the
// add-in uses to attach feature attributes to elements, kept with the model and the element.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;
using Dgn = Bentley.Interop.MicroStationDGN;

namespace Bentley.General { internal static class Placeholder { } }
namespace Bentley.ECObjects.XML { internal static class Placeholder { } }

namespace Bentley.ECObjects
{
    public static class ECObjects
    {
        public static ECPrimitiveType StringType { get; } = new ECPrimitiveType("string");
        public static ECPrimitiveType IntegerType { get; } = new ECPrimitiveType("int");
        public static ECPrimitiveType LongType { get; } = new ECPrimitiveType("long");
        public static ECPrimitiveType DoubleType { get; } = new ECPrimitiveType("double");
        public static ECPrimitiveType DateTimeType { get; } = new ECPrimitiveType("dateTime");
    }
}

namespace Bentley.ECObjects.Schema
{
    public class ECPrimitiveType
    {
        internal readonly string Name;
        internal ECPrimitiveType(string name) { Name = name; }
    }

    public class ECSchema
    {
        internal readonly int Major, Minor;
        internal readonly List<IECClass> Classes = new List<IECClass>();

        /// <summary>
        /// The namespace prefix argument is dropped in this stub, unlike the ECObjects ECSchema,
        /// which keeps it as the schema's namespace prefix.
        /// </summary>
        public ECSchema(string name, int major, int minor, string namespacePrefix)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name)); Major = major; Minor = minor;
        }

        public string Name { get; }
        public string DisplayLabel { internal get; set; }
        internal string FullName => Name + "." + Major.ToString("00") + "." + Minor.ToString("00");

        public IECClass GetClass(string name) => Classes.FirstOrDefault(c => ((ECClass)c).Name == name);

        public void AddClass(IECClass ecClass)
        {
            if (GetClass(((ECClass)ecClass).Name) != null) throw new ArgumentException("Class " + ((ECClass)ecClass).Name + " exists");
            Classes.Add(ecClass);
        }
    }

    public interface IECClass
    {
        string DisplayLabel { set; }
        void Add(ECProperty property);
        IECInstance CreateInstance(int capacity);
    }

    public class ECClass : IECClass
    {
        internal readonly string Name;
        internal readonly List<ECProperty> Properties = new List<ECProperty>();

        public ECClass(string name) { Name = name ?? throw new ArgumentNullException(nameof(name)); }

        public string DisplayLabel { internal get; set; }

        public void Add(ECProperty property)
        {
            if (Properties.Any(p => p.Name == property.Name)) throw new ArgumentException("Property " + property.Name + " exists in " + Name);
            Properties.Add(property);
        }

        public IECInstance CreateInstance(int capacity) => new ECInstance(this);

        internal string Describe() => Name + "(" + string.Join(", ", Properties.Select(p => p.Name + ":" + p.Type.Name)) + ")";
    }

    public class ECProperty
    {
        internal readonly string Name;
        internal readonly ECPrimitiveType Type;
        public ECProperty(string name, ECPrimitiveType type) { Name = name; Type = type ?? throw new ArgumentNullException(nameof(type)); }
        public string DisplayLabel { internal get; set; }
    }

    public static class ECNameValidation
    {
        /// <summary>Encodes each character that is not a letter, digit or '_' (and a leading digit) as __xhhhh__.</summary>
        public static bool EncodeToValidName(ref string name)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                bool ok = c < 128 && (char.IsLetter(c) || c == '_' || (i > 0 && char.IsDigit(c)));
                sb.Append(ok ? c.ToString() : "__x" + ((int)c).ToString("x4") + "__");
            }
            bool changed = sb.ToString() != name;
            name = sb.ToString();
            return changed;
        }
    }
}

namespace Bentley.ECObjects.Instance
{
    public interface IECInstance
    {
        string InstanceId { set; }
        ECPropertyValue this[string propertyName] { get; }
    }

    public class ECPropertyValue
    {
        readonly ECInstance owner;
        readonly string name;
        internal ECPropertyValue(ECInstance owner, string name) { this.owner = owner; this.name = name; }
        public string StringValue { set => owner.Values[name] = value; }
        public int IntValue { set => owner.Values[name] = value; }
        public double DoubleValue { set => owner.Values[name] = value; }
    }

    internal class ECInstance : IECInstance
    {
        internal readonly ECClass Class;
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        internal Dictionary<string, object> Written; // the values as last written to the element
        internal string Id;
        internal Dgn.Element Element;
        internal ECInstance(ECClass c) { Class = c; }

        public string InstanceId { set => Id = value; }

        public ECPropertyValue this[string propertyName] =>
            Class.Properties.Any(p => p.Name == propertyName) ? new ECPropertyValue(this, propertyName)
                : throw new ArgumentException("Class " + Class.Name + " has no property " + propertyName);
    }
}

namespace Bentley.Internal.MicroStation
{
    public class ModelReference
    {
        internal readonly Dgn.ModelReference Model;
        public ModelReference(IntPtr modelRefP)
        {
            Model = Dgn.Handles.Find(modelRefP.ToInt64()) as Dgn.ModelReference ?? throw new ArgumentException("Not a model reference");
        }
    }
}

namespace Bentley.ECXAttributes
{
    public static class ECXAttributes
    {
        /// <summary>Stores the schema in the model, replacing one of the same full name when replace is set.</summary>
        public static void ImportSchema(Bentley.Internal.MicroStation.ModelReference model, ECSchema schema, bool replace)
        {
            var list = model.Model.Schemas;
            int at = list.FindIndex(s => s.FullName == schema.FullName);
            if (at >= 0 && !replace) throw new InvalidOperationException("Schema " + schema.FullName + " is already in the model");
            if (at >= 0) list[at] = schema; else list.Add(schema);
        }
    }
}

namespace Bentley.MicroStation.XmlInstanceCore
{
    public static class XmlInstanceCreate
    {
        /// <summary>Attaches the instance to the element (which must be in that model); returns its new id.</summary>
        public static string CreateInstance(IntPtr elementRef, IntPtr modelRef, IECInstance instance)
        {
            var element = Dgn.Handles.Find(elementRef.ToInt64()) as Dgn.Element ?? throw new ArgumentException("Not an element in a model");
            if (Dgn.Handles.Find(modelRef.ToInt64()) != element.ModelReference) throw new ArgumentException("The element is not in that model");
            var inst = (ECInstance)instance;
            if (inst.Element != null) throw new InvalidOperationException("The instance is already attached");
            inst.Element = element;
            element.Instances.Add(inst);
            return element.ID + "-" + element.Instances.Count;
        }
    }

    public static class XmlInstanceUpdate
    {
        /// <summary>Writes the instance's values to the element it is attached to.</summary>
        public static void UpdateInstance(IECInstance instance, IntPtr modelRef, bool writeAll)
        {
            var inst = (ECInstance)instance;
            var model = Dgn.Handles.Find(modelRef.ToInt64()) as Dgn.ModelReference ?? throw new ArgumentException("Not a model reference");
            if (inst.Element == null || inst.Element.ModelReference != model) throw new ArgumentException("The instance is not attached to an element of that model");
            inst.Written = new Dictionary<string, object>(inst.Values);
        }
    }

    public class XmlInstanceECSchema
    {
        /// <summary>The schema of that full name (Name.MM.mm) stored in the active model, or null.</summary>
        public object GetLoadedSchema(string fullName) =>
            Bentley.MicroStation.InteropServices.Utilities.ComApp.ActiveModelReference.Schemas.FirstOrDefault(s => s.FullName == fullName);
    }
}
