namespace FDOAddIn.Common
{
  using System;
  using System.Collections.Generic;
  using OSGeo.FDO.Commands.Feature;
  using OSGeo.FDO.Schema;
  using global::FDOAddIn.MS32;

  /// <summary>
  /// An ElementAttribute list.
  /// </summary>
  public class ElementAttributeList : List<ElementAttribute>
  {
    public ElementAttributeList() 
    {
    }

    /// <summary>
    /// Construct from the current row of a reader and its class definition.
    /// </summary>
    public ElementAttributeList(IReader fdoReader, ClassDefinition classDefinition)
    {
      // These values carry across loop iterations. They are assigned again only when a listed data
      // type matches; a property of another type is skipped.
      string propValueStr = null;
      string propName = null;
      // Starts empty rather than null, so a class with no identity properties marks no primary
      // key.
      string identityName = string.Empty;

      try
      {
        PropertyDefinitionCollection propCollection = classDefinition.Properties;
        DataPropertyDefinitionCollection idPropCollection = classDefinition.IdentityProperties;
        if (idPropCollection != null && idPropCollection.Count > 0)
        {
          // Only the first identity property is treated as the key. Later ones in a composite
          // identity are not marked.
          identityName = idPropCollection[0].Name;
        }

        // Reader ordinal i is assumed to line up with property i of the class definition.
        for (int i = 0; i < propCollection.Count; ++i)
        {
          AttributeType valueType = AttributeType.String;
          propName = propCollection[i].Name;

          // Non-data properties, such as geometry, and null values are skipped, so the list can be
          // shorter than the property list.
          if ((propCollection[i].PropertyType == OSGeo.FDO.Schema.PropertyType.PropertyType_DataProperty) && (fdoReader.IsNull(i) == false))
          {
            switch (((DataPropertyDefinition)(propCollection[i])).DataType)
            {
              case OSGeo.FDO.Schema.DataType.DataType_String:
                propValueStr = fdoReader.GetString(i).ToString();
                valueType = AttributeType.String;
                break;

              case OSGeo.FDO.Schema.DataType.DataType_Byte:
                propValueStr = fdoReader.GetByte(i).ToString();
                valueType = AttributeType.Int;
                break;

              case OSGeo.FDO.Schema.DataType.DataType_Int16:
                propValueStr = fdoReader.GetInt16(i).ToString();
                valueType = AttributeType.Int;
                break;

              case OSGeo.FDO.Schema.DataType.DataType_Int32:
                propValueStr = fdoReader.GetInt32(i).ToString();
                valueType = AttributeType.Int;
                break;

              case OSGeo.FDO.Schema.DataType.DataType_Int64:
                propValueStr = fdoReader.GetInt64(i).ToString();
                valueType = AttributeType.Int;
                break;

              case OSGeo.FDO.Schema.DataType.DataType_Decimal:
              // Decimal is read through GetDouble and stored as Double.
              case OSGeo.FDO.Schema.DataType.DataType_Double:
                propValueStr = fdoReader.GetDouble(i).ToString();
                valueType = AttributeType.Double;
                break;

              case OSGeo.FDO.Schema.DataType.DataType_DateTime:
                propValueStr = fdoReader.GetDateTime(i).ToString();
                valueType = AttributeType.Date;
                break;

              // The other types (Boolean, Single ...) get no EC property, so they are skipped
              // rather than given the previous property's value.
              default:
                continue;
            }
            ElementAttribute attribute = new ElementAttribute(propName, propValueStr, valueType);
            // The key match ignores case, unlike the name lookups below, which use ==.
            if (identityName != null && identityName.Equals(propName, StringComparison.CurrentCultureIgnoreCase))
              attribute.IsPrimaryKey = true;

            Add(attribute);
          }
        }
      }
      catch (Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "ElementAttributeCollection: " + ex.Message);
        // Reported, then rethrown, so a partly built list is never returned.
        throw;
      }
    }// End public ElementAttributeList()

    /// <summary>
    /// Returns an empty string, never null, when no attribute is marked as the key.
    /// </summary>
    public string GetPrimaryKeyName()
    {
      string keyName=string.Empty;
      int index = this.FindIndex(attr => attr.IsPrimaryKey == true);
      if (index != -1)
      {
        keyName = this[index].Name;
      }
      return keyName;
    }// End GetPrimaryKeyName()

    /// <summary>
    /// Get an attribute from list.
    /// </summary>
    /// <param name="name">The attribute name.</param>
    public ElementAttribute GetAttribute(string name)
    {
      ElementAttribute retValue=null;
      // The match is exact and case-sensitive, and the first match wins. Returns null if none
      // matches.
      int index = this.FindIndex(attr => attr.Name == name);
      if (index > -1)
      {
        retValue=this[index];
      }
      return retValue;
    } // End GetAttribute()

    /// <summary>
    /// Get attribute value in list.
    /// </summary>
    /// <param name="name">The attribute name.</param>
    public string GetAttributeValue(string name)
    { 
      string responce=null;
      int index=this.FindIndex(attr=>attr.Name==name);
      if (index > -1)
      {
        responce=this[index].Value;
      }
      return responce;
    } // End GetAttributeValue()

    /// <summary>
    /// Gets the index of the attribute.
    /// </summary>
    /// <param name="name">The name of the attribute.</param>
    public int GetIndex(string name)
    {
      return this.FindIndex(attr => attr.Name==name);
    }

    /// <summary>
    /// Search and replace value in list.
    /// </summary>
    public bool SetValue(string name, string value)
    {
      bool retValue = false;
      // Changes only the first attribute with this name. Returns false and adds nothing if the
      // name is absent.
      int index = this.FindIndex(attr => attr.Name == name);
      if (index != -1)
      {
        this[index].Value = value;
        retValue = true;
      }
      return retValue;
    } // End SetValue()

    /// <summary>
    /// Add or Replace an attibute.
    /// </summary>
    public void AddOrReplaceAttribute(ElementAttribute newAttribute)
    {
      int index = this.FindIndex(attr=>attr.Name==newAttribute.Name);

      // Not found then add it.
      if (index == -1)
      {
        this.Add(newAttribute);
      }
      else
      {
        // Replaces the whole object at the same index, so the order is kept.
        this[index] = newAttribute;
      }
    } // End AddOrReplaceAttribute
  } // End class ElementAttributeList
}
