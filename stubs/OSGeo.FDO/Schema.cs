// Replacement of the OSGeo FDO API for this project (not FDO itself): the schema description
// (feature schemas, classes, properties) that the provider builds from a data file.
using System;
using System.Collections;
using System.Collections.Generic;
using FdoException = OSGeo.FDO.Common.Exception;

namespace OSGeo.FDO.Schema;

public enum DataType
{
    DataType_Boolean, DataType_Byte, DataType_DateTime, DataType_Decimal, DataType_Double, DataType_Int16,
    DataType_Int32, DataType_Int64, DataType_Single, DataType_String, DataType_BLOB, DataType_CLOB
}

/// <summary>
/// Only two of FDO's property kinds exist in this stub; the FDO API also has object, association
/// and raster properties (ObjectProperty is 1), so the value 1 never occurs here.
/// </summary>
public enum PropertyType { PropertyType_DataProperty = 0, PropertyType_GeometricProperty = 2 }

/// <summary>
/// Only plain and feature classes exist here, while FDO also defines network class types.
/// </summary>
public enum ClassType { ClassType_Class = 0, ClassType_FeatureClass = 1 }

/// <summary>
/// Schema elements in this stub are built only by the provider and are read-only, with a name but
/// no description or parent, whereas FDO's schema elements have public constructors and setters and
/// can be edited.
/// </summary>
public abstract class SchemaElement
{
    internal SchemaElement(string name) { Name = name; }
    public string Name { get; }
}

public abstract class PropertyDefinition : SchemaElement
{
    internal PropertyDefinition(string name) : base(name) { }
    public abstract PropertyType PropertyType { get; }
}

public class DataPropertyDefinition : PropertyDefinition
{
    internal DataPropertyDefinition(string name, DataType type) : base(name) { DataType = type; }
    public override PropertyType PropertyType => PropertyType.PropertyType_DataProperty;
    public DataType DataType { get; }
}

public class GeometricPropertyDefinition : PropertyDefinition
{
    internal GeometricPropertyDefinition(string name, int geometryTypes, bool hasElevation) : base(name)
    {
        GeometryTypes = geometryTypes; HasElevation = hasElevation;
    }

    public override PropertyType PropertyType => PropertyType.PropertyType_GeometricProperty;
    /// <summary>Mask of GeometricType flags: Point 1, Curve 2, Surface 4, Solid 8.</summary>
    public int GeometryTypes { get; }
    public bool HasElevation { get; }
}

public class PropertyDefinitionCollection : IEnumerable
{
    private readonly List<PropertyDefinition> items;
    internal PropertyDefinitionCollection(List<PropertyDefinition> items) { this.items = items; }
    public int Count => items.Count;
    public PropertyDefinition this[int index] => items[index];
    public IEnumerator GetEnumerator() => items.GetEnumerator();
}

public class DataPropertyDefinitionCollection : IEnumerable
{
    private readonly List<DataPropertyDefinition> items;
    internal DataPropertyDefinitionCollection(List<DataPropertyDefinition> items) { this.items = items; }
    public int Count => items.Count;
    public DataPropertyDefinition this[int index] => items[index];
    public IEnumerator GetEnumerator() => items.GetEnumerator();
}

/// <summary>A class of a schema; its properties are in the order of the data's columns.</summary>
public class ClassDefinition : SchemaElement
{
    internal ClassDefinition(string name, List<PropertyDefinition> properties, List<DataPropertyDefinition> identity) : base(name)
    {
        Properties = new PropertyDefinitionCollection(properties);
        IdentityProperties = new DataPropertyDefinitionCollection(identity);
    }

    public PropertyDefinitionCollection Properties { get; }
    public DataPropertyDefinitionCollection IdentityProperties { get; }
    public virtual ClassType ClassType => ClassType.ClassType_Class;

/// <summary>The index of the geometric property with this name (any case).</summary>
internal int GeometryIndex(string name)
{
    for (int i = 0; i < Properties.Count; i++)
        if (string.Equals(Properties[i].Name, name, StringComparison.OrdinalIgnoreCase) && Properties[i] is GeometricPropertyDefinition) return i;
    throw new FdoException("'" + name + "' is not a geometric property of class '" + Name + "'");
}
}

/// <summary>A class with geometry.</summary>
public class FeatureClass : ClassDefinition
{
    internal FeatureClass(string name, List<PropertyDefinition> properties, List<DataPropertyDefinition> identity, GeometricPropertyDefinition geometry)
        : base(name, properties, identity)
    {
        GeometryProperty = geometry;
    }

    public override ClassType ClassType => ClassType.ClassType_FeatureClass;
    /// <summary>The main geometry of the class (its first geometric property).</summary>
    public GeometricPropertyDefinition GeometryProperty { get; }
}

/// <summary>The classes of a schema, found by index or by name (<c>class</c> or <c>schema~class</c>, any case).</summary>
public class ClassCollection : IEnumerable
{
    private readonly List<ClassDefinition> items;
    internal ClassCollection(List<ClassDefinition> items, string schemaName) { this.items = items; SchemaName = schemaName; }
    internal string SchemaName { get; }
    public int Count => items.Count;
    public ClassDefinition this[int index] => items[index];

    public ClassDefinition this[string name] => Find(name) ?? throw new FdoException("Class '" + name + "' is not in schema '" + SchemaName + "'");

    public int Add(ClassDefinition value) { items.Add(value); return items.Count - 1; }
    public IEnumerator GetEnumerator() => items.GetEnumerator();

    internal ClassDefinition Find(string name)
    {
        if (name == null) return null;
        int sep = name.IndexOf('~');
        if (sep >= 0)
        {
            if (!string.Equals(name.Substring(0, sep), SchemaName, StringComparison.OrdinalIgnoreCase)) return null;
            name = name.Substring(sep + 1);
        }
        return items.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}

public class FeatureSchema : SchemaElement
{
    internal FeatureSchema(string name, ClassCollection classes) : base(name) { Classes = classes; }
    public ClassCollection Classes { get; }
}

public class FeatureSchemaCollection : IEnumerable
{
    private readonly List<FeatureSchema> items;
    internal FeatureSchemaCollection(List<FeatureSchema> items) { this.items = items; }
    public int Count => items.Count;
    public FeatureSchema this[int index] => items[index];
    public IEnumerator GetEnumerator() => items.GetEnumerator();
}
