/*
 * Reports what an FDO connection says it can do. One method tests for a single command code. Four
 * others each write one capability group (connection, command, geometry, schema) as informational
 * messages through DgnHelper.ShowMessage. Every method reads the capability interfaces from the
 * connection passed in, and the class holds no state, so the methods may be called in any order.
 * Each method catches exceptions from the capability reads and reports an error message instead of
 * throwing them.
 */
namespace FDOAddIn.Common
{
  using System;
  using OSGeo.FDO.Commands;
  using OSGeo.FDO.Connections;
  using OSGeo.FDO.Connections.Capabilities;
  using OSGeo.FDO.Schema;
  using OSGeo.FDO.Common;
  using global::FDOAddIn.MS32;

  public class Capabilities
  {
    /// <summary>
    /// Returns true when the command type's integer value appears in the provider's list of command
    /// codes. An empty list gives false, and so does any exception while reading the list, after an
    /// error message.
    /// </summary>
    public static bool SupportsCommand(IConnection connection, CommandType cmdType)
    {
      try
      {
        int[] commands = connection.CommandCapabilities.Commands;
        for (int count = 0; count < commands.GetLength(0); ++count)
        {
          if(commands[count]==((int)cmdType))
          {
            return true;
          }
        }
      }
      catch(System.Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "ListCommandCapabilities: " + ex.Message);
      }

      return false;
    }

    public static void ListConnectionCapabilities(IConnection connection)
    {
      // The heading is written before the try, so it appears even when reading the capabilities
      // fails.
      DgnHelper.ShowMessage(MessagePriority.Information, "CONNECTION CAPABILITIES =======");
      try
      {
        // All four groups share one try block: if any getter throws, the groups after it are not
        // listed and a single error message names this method.
        IConnectionCapabilities connectionCapabilities = connection.ConnectionCapabilities;

        DgnHelper.ShowMessage(MessagePriority.Information, "LOCK TYPES:");
        // Each lock type is printed by its enum name, one message per entry; an empty array prints
        // only the heading.
        foreach (OSGeo.FDO.Commands.Locking.LockType lockType in connectionCapabilities.LockTypes)
        {
          DgnHelper.ShowMessage(MessagePriority.Information, lockType.ToString());
        }

        DgnHelper.ShowMessage(MessagePriority.Information, "SPATIAL CONTEXT EXTENT TYPES:");
        foreach (OSGeo.FDO.Commands.SpatialContext.SpatialContextExtentType spatialContextExtentType in connectionCapabilities.SpatialContextTypes)
        {
          DgnHelper.ShowMessage(MessagePriority.Information, spatialContextExtentType.ToString());
        }

        OSGeo.FDO.Connections.Capabilities.ThreadCapability threadCapabilityType = connectionCapabilities.ThreadCapability;
        DgnHelper.ShowMessage(MessagePriority.Information, "Thread Capability: " + threadCapabilityType.ToString());

        bool configurable = connectionCapabilities.SupportsConfiguration();
        DgnHelper.ShowMessage(MessagePriority.Information, "Supports Configuration: " + configurable.ToString());
      }
      catch (System.Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "ListConnectionCapabilities: " + ex.Message);
      }
    }// End ListConnectionCapabilities

    /// <summary>
    /// Lists every command code the provider reports, then a derived create-datastore flag and five
    /// select flags, each as its own message.
    /// </summary>
    public static void ListCommandCapabilities(IConnection connection)
    {
      DgnHelper.ShowMessage(MessagePriority.Information, "COMMAND CAPABILITIES =======");      
      try
      {
        ICommandCapabilities commandCapabilities = connection.CommandCapabilities;
        bool supportsCreateDatabase = false;

        DgnHelper.ShowMessage(MessagePriority.Information, "COMMANDS:");

        int[] commands = commandCapabilities.Commands;
        for (int count = 0; count < commands.GetLength(0); ++count)
        {
          // Casting the raw code to CommandType lets ToString print its enum name; a code with no
          // matching member prints as the bare number.
          CommandType cmdType = ((CommandType)commands[count]);
          DgnHelper.ShowMessage(MessagePriority.Information, cmdType.ToString());

          // This flag compares the raw code, not the enum name printed above.
          if(commands[count]==(int)CommandType.CommandType_CreateDataStore)
          {
            supportsCreateDatabase=true;
          }
        }
        // False unless the loop above met the CreateDataStore code; an exception in the loop skips
        // this line and the select flags.
        DgnHelper.ShowMessage(MessagePriority.Information, "Supports create database: " + supportsCreateDatabase.ToString());

        // The select flags are queried one at a time after the command list, so a query that
        // throws stops the flags that follow it.
        bool supportsSelectDistinct = commandCapabilities.SupportsSelectDistinct();
        DgnHelper.ShowMessage(MessagePriority.Information, "Supports select distinct: " + supportsSelectDistinct.ToString());

        bool supportsSelectExpressions = commandCapabilities.SupportsSelectExpressions();
        DgnHelper.ShowMessage(MessagePriority.Information, "Supports select expressions: " + supportsSelectExpressions.ToString());

        bool supportsSelectFunctions = commandCapabilities.SupportsSelectFunctions();
        DgnHelper.ShowMessage(MessagePriority.Information, "Supports select functions: " + supportsSelectFunctions.ToString());

        bool supportsSelectOrdering = commandCapabilities.SupportsSelectOrdering();
        DgnHelper.ShowMessage(MessagePriority.Information, "Supports select ordering: " + supportsSelectOrdering.ToString());

        bool supportsSelectGrouping = commandCapabilities.SupportsSelectGrouping();
        DgnHelper.ShowMessage(MessagePriority.Information, "Supports select grouping: " + supportsSelectGrouping.ToString());

      }
      catch (System.Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "ListCommandCapabilities: " + ex.Message);
      }
    }// End ListCommandCapabilities()

    /// <summary>
    /// Lists the geometry types and component types the provider accepts and the Z and M flags,
    /// then hands the connection to SpatialContext.GetSpatialContext.
    /// </summary>
    public static  void ListGeometricCapabilities(IConnection connection)
    {
      DgnHelper.ShowMessage(MessagePriority.Information, "GEOMETRIC CAPABILITIES =======");

      try
      {
        IGeometryCapabilities geometryCapabilities = connection.GeometryCapabilities;
        OSGeo.FDO.Common.GeometryType[] geometryTypes = geometryCapabilities.GeometryTypes;

        DgnHelper.ShowMessage(MessagePriority.Information, "GEOMETRY TYPES:");
        foreach (OSGeo.FDO.Common.GeometryType geometryType in geometryTypes)
        {
          DgnHelper.ShowMessage(MessagePriority.Information, geometryType.ToString());
        }

        OSGeo.FDO.Common.GeometryComponentType[] componentTypes = geometryCapabilities.GeometryComponentTypes;
        DgnHelper.ShowMessage(MessagePriority.Information, "GEOMETRY COMPONENT TYPES:");
        foreach (OSGeo.FDO.Common.GeometryComponentType geometryComponent in componentTypes)
        {
          DgnHelper.ShowMessage(MessagePriority.Information, geometryComponent.ToString());
        }

        // Dimensionalities is read as a bit mask: bit 0x01 sets HasZ and bit 0x02 sets HasM, so a
        // value of 3 reports both and 1 reports only HasZ.
        bool hasZ = ((geometryCapabilities.Dimensionalities & 0x01) == 0x01);
        bool hasM = ((geometryCapabilities.Dimensionalities & 0x02) == 0x02);
        DgnHelper.ShowMessage(MessagePriority.Information, "HasZ: " + hasZ.ToString());
        DgnHelper.ShowMessage(MessagePriority.Information, "HasM: " + hasM.ToString());

        // Called inside the same try, so an exception from it is reported under this method's
        // error prefix, after the geometry messages already shown.
        SpatialContext.GetSpatialContext(connection);

      }
      catch (System.Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "ListGeometricCapabilities: " + ex.Message);
      }
    }// ListGeometricCapabilities

    public static void ListSchemaCapabilities(IConnection connection)
    {
      DgnHelper.ShowMessage(MessagePriority.Information, "SCHEMA CAPABILITIES =======");
      try
      {
        ISchemaCapabilities schemaCapabilities = connection.SchemaCapabilities;

        OSGeo.FDO.Schema.DataType[] dataTypes = schemaCapabilities.DataTypes;
        DgnHelper.ShowMessage(MessagePriority.Information, "SUPPORTED DATA TYPES:");
        foreach (OSGeo.FDO.Schema.DataType dataType in dataTypes)
        {
          DgnHelper.ShowMessage(MessagePriority.Information, dataType.ToString());
        }

        ClassType[] classTypes = schemaCapabilities.ClassTypes;
        DgnHelper.ShowMessage(MessagePriority.Information, "SUPPORTED CLASS TYPES:");
        foreach (ClassType classType in classTypes)
        {
          DgnHelper.ShowMessage(MessagePriority.Information, classType.ToString());
        }

        // The reserved characters are appended as one raw string, not one message per character.
        string reservedCharsForName = schemaCapabilities.ReservedCharactersForName;
        DgnHelper.ShowMessage(MessagePriority.Information, "RESERVED CHARACTERS FOR NAMES: " + reservedCharsForName);

        int maxDecimalPrecision = schemaCapabilities.MaximumDecimalPrecision;
        DgnHelper.ShowMessage(MessagePriority.Information, "MAXIMUM DECIMAL PRECISION: " + maxDecimalPrecision.ToString());

        DataType[] supportedAutoGeneratedTypes = schemaCapabilities.SupportedAutoGeneratedTypes;
        DgnHelper.ShowMessage(MessagePriority.Information, "SUPPORTED AUTO GENERATED TYPES:");
        foreach (DataType supportedAutoGeneratedType in supportedAutoGeneratedTypes)
        {
          DgnHelper.ShowMessage(MessagePriority.Information, supportedAutoGeneratedType.ToString());
        }

        DataType[] supportedIdentityPropertyTypes = schemaCapabilities.SupportedIdentityPropertyTypes;
        DgnHelper.ShowMessage(MessagePriority.Information, "SUPPORTED IDENTITY PROPERTIES:");
        foreach (DataType supportedIdentityPropertyType in supportedIdentityPropertyTypes)
        {
          DgnHelper.ShowMessage(MessagePriority.Information, supportedIdentityPropertyType.ToString());
        }

        // Read as a property here, unlike the select flags, which are method calls on the command
        // capabilities.
        bool supportsAutoIdGeneration = schemaCapabilities.SupportsAutoIdGeneration;
        DgnHelper.ShowMessage(MessagePriority.Information, "SUPPORTS AUTO ID GENERATION: " + supportsAutoIdGeneration.ToString());

      }
      catch (System.Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "ListSchemaCapabilities: " + ex.Message);
      }
    }
  }// End class Capabilities

} // End namespace
