/*
 * Holds one named attribute as a string value, with its AttributeType, primary key flag and pick
 * list name. The constructor that takes an FDO data type gets the AttributeType from a fixed
 * lookup table. The Get*Value methods convert the stored string when they are called.
 */
using System;

using FDOAddIn.MS32;
using EC = Bentley.ECObjects.Instance;

namespace FDOAddIn.Common
{
    /// <summary>
    /// MicroStation Linkage type attribute, with extensions for Feature Database
    /// </summary>
    public class ElementAttribute
    {
        #region Properties

        public string Name { get; set; }

        public string Value { get; set; }

        public AttributeType Type {get; set;}

        public bool IsPrimaryKey { get; set; }

        public string PickListName { get; set; }

      #endregion
    
      #region Constructors

        public ElementAttribute(string name)
        {
            Name = name;
        }
   
        public ElementAttribute(string name, string value, AttributeType type)
        {
            Name = name;
            Value = value;
            Type = type;
        }

        public ElementAttribute(string name, string value, OSGeo.FDO.Schema.DataType fdoType)
        {
            Name = name;
            Value = value;
            // Throws for data types outside the lookup table in GetTypeFromFDOType.
            Type = GetTypeFromFDOType(fdoType);
        }

        #endregion

      #region Type

        /// <summary>
        /// Map between FDO types and MicroStation types
        /// </summary>
        public static AttributeType GetTypeFromFDOType(OSGeo.FDO.Schema.DataType fdoType)
        {
            // The array is indexed by the numeric value of the FDO data type, so its entries must
            // stay in that enum's order; a value below 0 or above 11 throws
            // IndexOutOfRangeException.
            AttributeType[] attributeTypes = 
            {
                AttributeType.Boolean,
                AttributeType.Int,
                AttributeType.Date,
                AttributeType.Double,
                AttributeType.Double,
                AttributeType.Int,
                AttributeType.Int,
                AttributeType.Int,
                AttributeType.Double,
                AttributeType.String,
                AttributeType.String,
                AttributeType.String
            };

            return attributeTypes[(int)fdoType];
        }

        public void SetType(OSGeo.FDO.Schema.DataType fdoType)
        {
        }

        #endregion
        
      #region Value

        public String GetStringValue()
        {
            return Value;
        }

        public int GetIntValue()
        {
            // Parses with the current culture and throws if Value is null or not a whole number.
            return int.Parse(Value);
        }

        public double GetDoubleValue()
        {
            // Commas become dots before an invariant-culture parse, so "3,5" and "3.5" both give
            // 3.5.
            return double.Parse(Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
        }

        public bool GetBoolValue()
        {
            return bool.Parse(Value);
        }

        public DateTime GetDateValue()
        {
            // Parses with the current culture, so the accepted date formats depend on the
            // machine's settings.
            return DateTime.Parse(Value);
        }

        #endregion
    }
}
