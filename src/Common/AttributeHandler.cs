/*
 * Provides a base attribute handler that moves attributes between DGN elements and FDO features.
 * Most virtual members here do nothing or return fixed defaults. The static helpers do the real
 * work: they find a layer's geometry and identity columns, read one reader column as text, and
 * turn an ElementAttributeList into FDO PropertyValues. Column lookups go from
 * MapLayer.ConnectionName through Globals.ActiveMap to the schema class named by FeatureName.
 * Every catch block shows the exception as a MicroStation error message and then rethrows it, so
 * callers still see the failure.
 */
using System;
using System.Collections;
using System.Text;
using Bentley.Interop.MicroStationDGN;
using FDOAddIn.MS32;

using OSGeo.FDO.Schema;
using OSGeo.FDO.Commands;
using OSGeo.FDO.Expression;
using OSGeo.FDO.ClientServices;
using OSGeo.FDO.Commands.Feature;
using OSGeo.FDO.Connections;
using OSGeo.FDO.Common;

namespace FDOAddIn.Common
{
    /*
     * All necessary information to identify a DGN element on an FDO feature
     */
    public class AttributeHandler // AttributeSchemaHandler
    {
        /// <summary>
        /// The schema and pick-list members down to SavePickLists are empty here, and ReadSchema
        /// always reports true. A handler that needs real behaviour overrides them; the schema
        /// members default to Globals.INSTANT_SCHEMA_NAME.
        /// </summary>
        public virtual void CreateSchema(string schemaName = Globals.INSTANT_SCHEMA_NAME, bool deleteExistingSchema = true) { }

        public virtual bool ReadSchema(string schemaName = Globals.INSTANT_SCHEMA_NAME) { return true; }

        public virtual void CloseSchema(string schemaName = Globals.INSTANT_SCHEMA_NAME) { }

        public virtual void CreateClassDefinition(string className, ClassDefinition classDefinition) { }
        
        public virtual void CreateClassDefinitions(ArrayList mapLayers = null) { }
        
        public virtual void InitQueryPickLists(Map map) { }

        public virtual void SavePickLists(Map map) { }

        public static string GetGeometryColumn(MapLayer mapLayer)
        {
            // Stays null when the class has no geometric property, so null is returned in that
            // case.
            string geometryColumn = null;

            try
            {
                // Get all properties
                PropertyDefinitionCollection properties = Globals.ActiveMap.GetConnectionInfo(mapLayer.ConnectionName).GetSchemaClasses()[mapLayer.FeatureName].Properties;
                // Properties are scanned in schema order, so the first geometric property found is
                // the one returned, even if the class has several.
                for (int i = 0; i < properties.Count; i++)
                {
                    // Get PropertyDefinition and PropertyType
                    if (properties[i].PropertyType == PropertyType.PropertyType_GeometricProperty)
                    {
                        return properties[i].Name;
                    }
                }
            }
            catch (Exception e)
            {
                // The error is reported in MicroStation and then rethrown unchanged.
                DgnHelper.ShowMessage(MessagePriority.Error, "GetGeometryColumn: " + e.Message);
                throw;
            }
            return geometryColumn;
        }
        
        public static string GetPrimaryKeyColumn(MapLayer mapLayer)
        {
            // Remains null when GetSchemaClasses gives null or the class has no identity property.
            string primaryKey = null;
            try
            {
                ClassCollection classes;
                ConnectionInfo info = Globals.ActiveMap.GetConnectionInfo(mapLayer.ConnectionName);
                classes = info.GetSchemaClasses();
                if (classes != null)
                {
                    ClassDefinition classDef = classes[mapLayer.FeatureName];
                    // Each identity property overwrites primaryKey. With a composite key the last
                    // one enumerated is returned; for example, keys A and B give B.
                    foreach (DataPropertyDefinition propId in classDef.IdentityProperties)
                    {
                        primaryKey = propId.Name;
                    }
                }
            }
            catch (Exception e)
            {
                // The message says GetUniqueColumn although it comes from GetPrimaryKeyColumn, so
                // search logs for that text.
                DgnHelper.ShowMessage(MessagePriority.Error, "GetUniqueColumn: " + e.Message);
                throw;
            }

            return primaryKey;
        }
        
        /*
         * Gets value of FDOAttribute as string
         */
        public virtual string GetAttributeAsString(PropertyValueCollection propertyValues, string propertyName)
        {
            try
            {
                // A null name, or a name not found by FindItem, gives null instead of an error.
                if (propertyName != null)
                {
                    PropertyValue propValue = propertyValues.FindItem(propertyName);
                    if (propValue != null)
                    {
                        // The value's own ToString decides the text format.
                        return propValue.Value.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "GetAttributeAsString: " + e.Message);
                throw;
            }
            return null;
        }

        /*
         * Gets value of FDOAttribute (connected by primary key) of current FDO feature as string 
         */
        public static string GetAttributeAsString(IReader fdoReader, PropertyDefinitionCollection properties, string propertyName)
        {
            // Stays null when no data property matches the name, or when its data type has no case
            // below.
            string attr = null;
            try
            {
                if (propertyName != null)
                {
                    // The index i of the matching definition is passed directly to the reader's
                    // getters. So properties must list the reader's columns in the same order and
                    // count.
                    for (int i = 0; i < properties.Count; i++)
                    {
                        // Names match case-insensitively under the current culture; for example,
                        // "NAME" finds a property called "Name".
                        if (propertyName.Equals(properties[i].Name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // A null column is caught here before any typed getter is called, and
                            // returns null.
                            if (fdoReader.IsNull(i))
                            {
                                return null;
                            }

                            // Convert attribute value to string
                            if (properties[i].PropertyType == PropertyType.PropertyType_DataProperty)
                            {
                                // DataType
                                switch (((DataPropertyDefinition)properties[i]).DataType)
                                {
                                    case OSGeo.FDO.Schema.DataType.DataType_String:
                                        attr = fdoReader.GetString(i).ToString();
                                        break;
                                    case OSGeo.FDO.Schema.DataType.DataType_Int16:
                                        attr = fdoReader.GetInt16(i).ToString();
                                        break;
                                    case OSGeo.FDO.Schema.DataType.DataType_Int32:
                                        attr = fdoReader.GetInt32(i).ToString();
                                        break;
                                    case OSGeo.FDO.Schema.DataType.DataType_Int64:
                                        attr = fdoReader.GetInt64(i).ToString();
                                        break;
                                    // Decimal columns are read with GetDouble and formatted as a
                                    // double.
                                    case OSGeo.FDO.Schema.DataType.DataType_Decimal:
                                    case OSGeo.FDO.Schema.DataType.DataType_Double:
                                        attr = fdoReader.GetDouble(i).ToString();
                                        break;
                                    // DateTime text uses the current culture's default format, so
                                    // the same value can read differently on machines with
                                    // different cultures.
                                    case OSGeo.FDO.Schema.DataType.DataType_DateTime:
                                        attr = fdoReader.GetDateTime(i).ToString();
                                        break;
                                    // Any other data type leaves attr null, and null is returned.
                                    default:
                                        break;
                                }
                                return attr;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "GetAttributeAsString: " + e.Message);
                throw;
            }
            return attr;
        }

        /*
         * Converts DGN element attributes to FDO attributes
         */
        public virtual void CreateFDOAttributesFromElement(Element element, ref PropertyValueCollection propertyValues, string idColumn = null)
        {
        }

        /// <summary>
        /// Base defaults: no key attribute, GetAttributesFromElement returns null and HasAttributes
        /// returns false. A caller using a handler that does not override them receives these
        /// values.
        /// </summary>
        public virtual ElementAttribute GetPrimaryKeyFromElement(Element element)
        {
            return null;
        }

        /*
         * Converts DGN element attributes to attribute list
         */
        public virtual ElementAttributeList GetAttributesFromElement(Element element)
        {
            return null;
        }

        /*
         * Create FDO attributes from attribute list
         */
        public static void CreateFDOAttributesFromList(ElementAttributeList attributeList, ref PropertyValueCollection propertyValues, string primaryKey)
        {
            // An empty key keeps the Equals check below away from a null argument, so only an
            // attribute with an empty name would be skipped.
            if (primaryKey == null)
            {
                primaryKey = String.Empty;
            }

            // Copy DGN attributes to FDO feature
            foreach (ElementAttribute attr in attributeList)
            {
                PropertyValue propertyValue = null;
                // The key attribute is left out of propertyValues, matched case-insensitively; for
                // example, primaryKey "ID" skips an attribute named "id".
                if (!attr.Name.Equals(primaryKey, StringComparison.CurrentCultureIgnoreCase))
                {
                    switch (attr.Type)
                    {
                        case AttributeType.String:
                            // A null Value leaves propertyValue null for every handled type, so
                            // the attribute is not written.
                            if (attr.Value != null)
                            {
                                OSGeo.FDO.Expression.StringValue value = new StringValue(attr.Value);
                                propertyValue = new PropertyValue(attr.Name, value);
                            }
                            break;
                        case AttributeType.Boolean:
                            if (attr.Value != null)
                            {
                                // Any non-zero integer gives true; for example, 2 becomes true and
                                // 0 becomes false.
                                OSGeo.FDO.Expression.BooleanValue value = new BooleanValue(attr.GetIntValue() != 0);
                                propertyValue = new PropertyValue(attr.Name, value);
                            }
                            break;
                        case AttributeType.Int:
                            if (attr.Value != null)
                            {
                                OSGeo.FDO.Expression.Int32Value value = new Int32Value(attr.GetIntValue());
                                propertyValue = new PropertyValue(attr.Name, value);
                            }
                            break;
                        case AttributeType.Double:
                            if (attr.Value != null)
                            {
                                OSGeo.FDO.Expression.DoubleValue value = new DoubleValue(attr.GetDoubleValue());
                                propertyValue = new PropertyValue(attr.Name, value);
                            }
                            break;
                        case AttributeType.Date:
                            if (attr.Value != null)
                            {
                                OSGeo.FDO.Expression.DateTimeValue value = new DateTimeValue(attr.GetDateValue());
                                propertyValue = new PropertyValue(attr.Name, value);
                            }
                            break;
                        default:
                            break;
                    }
                    // A name already present in propertyValues is not added again. Earlier
                    // entries, including duplicates within attributeList, keep their first value.
                    // A null value or an unhandled type gives no property value and adds nothing.
                    if (propertyValue != null && propertyValues.FindItem(attr.Name) == null)
                    {
                        // Can not add twice, because it seems propertyValues delete both on adding!
                        propertyValues.Add(propertyValue);
                    }
                }
            }
        }

        /*
         * Adds FDO feature attributes to an DGN element
         */
        public virtual void AddAttributes(Element element, string className, IFeatureReader fdoReader, PropertyDefinitionCollection properties)
        {
        }

        /*
         * Adds FDO attribute list to an DGN element
         */
        public virtual void AddAttributes(Element element, string className, ElementAttributeList attributeList)
        {
        }

        /*
         * Checkes if element has any attribute
         */
        public virtual bool HasAttributes(Element element)
        {
            return false;
        }

        public virtual void SaveSchemaToDgn()
        {
        }
    }
}
