/*
 * Holds one EC schema in memory (myECSchema), fills it with EC classes built from FDO class
 * definitions, imports it into the active model and attaches EC instances with attribute values to
 * elements. The expected order is CreateSchema first (it sets the name and creates or reuses the
 * schema), then CreateClassDefinitions (filters map layers, describes their FDO schemas, adds
 * classes and saves the schema once), then AddAttributes for each element. Every method after
 * CreateSchema reads myECSchema, so calling them before CreateSchema ends in the catch blocks with
 * an error message.
 */
using System;
using System.Collections;

using Bentley.Interop.MicroStationDGN;
using Bentley.MicroStation.XmlInstanceCore;
using Bentley.MicroStation.InteropServices;

using Bentley.ECObjects;
using Bentley.ECObjects.Schema;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.XML;
using Bentley.ECXAttributes;

using OSGeo.FDO.Schema;
using OSGeo.FDO.Runtime;
using OSGeo.FDO.Common;

using FDOAddIn.Common;

namespace FDOAddIn.MS32
{
    /// <summary>
    /// Implementation of ECAttributes handler for MicroStation V8i.
    /// The element.MdlElementRef() call fails in Update if called earlier in a keyin.
    /// </summary>
    public class ECAttributeHandler : AttributeHandler
    {
        private static Application app = Bentley.MicroStation.InteropServices.Utilities.ComApp;
        /// <summary>
        /// Shared by every method; null until CreateSchema runs, and replaced only when a schema
        /// with a different sanitized name is requested.
        /// </summary>
        private ECSchema myECSchema;

        /// <summary>
        /// Sanitized schema name; LoadSchemaFromModel appends a version suffix to it to find the
        /// loaded schema.
        /// </summary>
        public string SchemaName { get; private set; }
        /// <summary>
        /// Set to 1 and 0 by CreateSchema and passed to the ECSchema constructor.
        /// </summary>
        public int SchemaMajorVersion { get; private set; }
        public int SchemaMinorVersion { get; private set; }

        /// <summary>
        /// Create a ECSchema object or load it from the model
        /// </summary>
        /// <param name="schemaName"></param>
        public override void CreateSchema(string schemaName = Globals.INSTANT_SCHEMA_NAME, 
            bool deleteExistingSchema = true)
        {
            // The sanitized name becomes the schema name, while the unmodified schemaName is kept
            // only as the display label.
            string name = Helper.MakeStringAlphaNumericOnly(schemaName, true);
            SchemaName = name;
            SchemaMajorVersion = 1;
            SchemaMinorVersion = 0;
            
            try
            {
                if (SchemaLoadedInModel() == false)
                {
                    // Reusing the in-memory schema when the sanitized name matches keeps classes
                    // added by earlier calls; a different name discards them.
                    if (myECSchema == null || myECSchema.Name.Equals(name) == false)
                    {
                        myECSchema = new ECSchema(name, SchemaMajorVersion,
                            SchemaMinorVersion, "fdo");
                        myECSchema.DisplayLabel = schemaName;
                    }
                }
                else
                {
                    // load existing schema from the active model
                    LoadSchemaFromModel();
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateSchema: " + e.Message);
                // Rethrown after reporting so the caller can stop instead of adding classes to a
                // schema that was not created.
                throw;
            }
        }

        public override void CloseSchema(string schemaName = Globals.INSTANT_SCHEMA_NAME)
        {
            
        }

        /// <summary>
        /// Create class definition based on a FDO feature class
        /// </summary>
        /// <param name="className"></param>
        /// <param name="classDefinition"></param>
        public override void CreateClassDefinition(string className, ClassDefinition classDefinition)
        {
            try
            {
                // replace special characters, it will invalidate the schema file
                ECProperty prop = null;
                // Same sanitizing as in AddAttributes, so the class can be found again by its
                // original name.
                string name = Helper.MakeStringAlphaNumericOnly(className, true);

                PropertyDefinitionCollection propList = classDefinition.Properties;
                // does the class exist?
                IECClass fdoClass = myECSchema.GetClass(name);

                // existing class?
                if (fdoClass != null)
                {
                    // An existing class only gets its label refreshed; its properties stay as
                    // first defined, even if the FDO definition has changed since.
                    fdoClass.DisplayLabel = className;
                    return;
                }

                fdoClass = new ECClass(name);
                fdoClass.DisplayLabel = className;

                // add {pName, object.ToString()} pairs as user data
                if (propList != null)
                {
                    for (int p = 0; p < propList.Count; p++)
                    {
                        string orgName = propList[p].Name;
                        string safeName = Helper.MakeStringAlphaNumericOnly(orgName, true);

                        // Only data properties become EC properties; other FDO property types are
                        // skipped.
                        if (propList[p].PropertyType == PropertyType.PropertyType_DataProperty)
                        {
                            DataPropertyDefinition dp = (DataPropertyDefinition)propList[p];
                            // Reset for each property so that a data type not handled by the
                            // switch leaves prop null and is skipped, rather than adding the
                            // previous property again.
                            prop = null;
                            switch (dp.DataType)
                            {
                                case DataType.DataType_String: // Store as string
                                    prop = new ECProperty(safeName, ECObjects.StringType);
                                    break;
                                // BYTE, INT16, INT32
                                case DataType.DataType_Byte:
                                // Byte, Int16 and Int32 all map to the EC integer type; Int64
                                // needs the long type to keep its range.
                                case DataType.DataType_Int16:
                                case DataType.DataType_Int32:
                                    {
                                        prop = new ECProperty(safeName, ECObjects.IntegerType);
                                        break;
                                    }
                                case DataType.DataType_Int64:
                                    {
                                        prop = new ECProperty(safeName, ECObjects.LongType);
                                        break;
                                    }
                                // Decimal is stored as double, so values beyond double precision
                                // lose digits.
                                case DataType.DataType_Decimal:
                                case DataType.DataType_Double:
                                    prop = new ECProperty(safeName, ECObjects.DoubleType);
                                    break;
                                case DataType.DataType_DateTime:
                                    prop = new ECProperty(safeName, ECObjects.DateTimeType);
                                    break;
                            }

                            if (prop != null)
                            {
                                // The FDO name stays visible as the label, while the sanitized
                                // name is the key AddAttributes uses to look the property up.
                                prop.DisplayLabel = orgName;
                                fdoClass.Add(prop);
                            }
                        }
                    }

                    // The class is added only when the FDO definition has a property collection;
                    // with null Properties the new class is built but never added to the schema.
                    myECSchema.AddClass(fdoClass);
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CreateClassDefinition: " + e.Message);
                throw;
            }            
        }

        /// <summary>
        /// Uses the MapLayers to create a complete class list; null gives no classes
        /// </summary>
        /// <param name="mapLayers"></param>
        public override void CreateClassDefinitions(ArrayList mapLayers = null)
        {
            int i = 0;
            // A null list is treated as empty, so no classes are created and the schema is not
            // saved.
            foreach (MapLayer ml in mapLayers ?? new ArrayList())
            {
                // whole map or only for this layer
                if (Globals.UseAttributes == AttributesUsage.Always || 
                    (Globals.UseAttributes == AttributesUsage.ByMapLayer && ml.UseAttributes == true))
                {
                    // just to be sure, make sure FDO destination connection is configured
                    var schemaList =
                        ConnectionHandler.DescribeSchema(Globals.ActiveMap.GetConnectionInfo(ml.ConnectionName).FDOConnection);

                    // The FDO schema is indexed by the layer's FeatureName, but the EC class is
                    // named after its TableName; AddAttributes must be called with the same table
                    // name.
                    ClassDefinition cs = schemaList[ml.FeatureName];
                    CreateClassDefinition(ml.TableName, cs);
                    // Counts every layer processed, including ones whose class already existed and
                    // was only relabelled.
                    i++;
                }
            }

            // only update if any class definition was created
            if (i > 0)
            {
                // Saving once after the loop imports all new classes in a single call instead of
                // once per layer.
                SaveSchemaToDgn();
            }
        }

        /// <summary>
        /// Add a list of attribute tags to an element
        /// </summary>
        /// <param name="element"></param>
        /// <param name="attributeList"></param>
        /// <returns></returns>
        public override void AddAttributes(Element element, string className, ElementAttributeList attributeList)
        {
            string attribute = string.Empty;

            try
            {
                if (element == null || className == null || className.Length == 0)
                {
                    DgnHelper.ShowMessage(MessagePriority.Error, "AddECAttributes: Illegal or missing parameter");
                    return;
                }

                // Sanitized exactly as in CreateClassDefinition; for example a name that differs
                // only in characters removed by the sanitizer maps to the same class.
                string name = Helper.MakeStringAlphaNumericOnly(className, true);
                // get the corresponding class
                IECClass fdoClass = myECSchema.GetClass(name);
                if (fdoClass == null)
                {
                    DgnHelper.ShowMessage(MessagePriority.Error, "AddAttributes: cannot find class <" + className + ">");
                    return;
                }

                // save attach in MicroStation
                IntPtr p = (IntPtr)element.MdlElementRef();
                IntPtr pRef = (IntPtr)element.ModelReference.MdlModelRefP();
                // An instance of the class is created here and then linked to the element through
                // its native element and model pointers.
                IECInstance newInstance = fdoClass.CreateInstance(attributeList.Count);

                // The id returned when the instance is attached to the element is stored on the
                // instance so the later update writes to that same attachment.
                string instanceId = XmlInstanceCreate.CreateInstance(p, pRef, newInstance);
                newInstance.InstanceId = instanceId;

                // set attribute values
                foreach (ElementAttribute attrib in attributeList)
                {
                    // Kept in a variable outside the loop so the error message names the attribute
                    // being written when a failure occurs.
                    attribute = attrib.Name;
                    // An attribute whose sanitized name has no property in the class throws here;
                    // the catch block then reports it, the remaining attributes are not set and
                    // UpdateInstance is never reached.
                    string propertyName = Helper.MakeStringAlphaNumericOnly(attribute, true);

                    switch (attrib.Type)
                    {
                        case AttributeType.String:
                            newInstance[propertyName].StringValue = attrib.GetStringValue();
                            break;
                        case AttributeType.Int:
                            newInstance[propertyName].IntValue = attrib.GetIntValue();
                            break;
                        case AttributeType.Double:
                            newInstance[propertyName].DoubleValue = attrib.GetDoubleValue();
                            break;
                        // Dates are written through the string value, so their format is whatever
                        // GetStringValue produces.
                        case AttributeType.Date:
                            newInstance[propertyName].StringValue = attrib.GetStringValue();
                            break;
                    }
                }

                // Writes all the values set above to the instance attached to the element in one
                // update.
                XmlInstanceUpdate.UpdateInstance(newInstance, pRef, true);
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "AddECAttributes[" + attribute + "]: " + e.Message);
            }
        }

        /// <summary>
        /// Save schema to the current model
        /// FromXmlFile, From XmlString, Import(from ECSchema)
        /// </summary>
        public override void SaveSchemaToDgn()
        {
            try
            {
                // Wraps the active model's native pointer in the managed model reference type that
                // ImportSchema expects.
                Bentley.Internal.MicroStation.ModelReference modelRef = new
                    Bentley.Internal.MicroStation.ModelReference((IntPtr)app.ActiveModelReference.MdlModelRefP());

                // call wrapped native method
                ECXAttributes.ImportSchema(modelRef, myECSchema, true);
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "SaveSchemaToDgn: " + e.Message);
            }
        }

        /// <summary>
        /// Check if schema is already loaded in current model
        /// </summary>
        /// <returns></returns>
        private bool SchemaLoadedInModel()
        {
            return false;
        }

        /// <summary>
        /// Load ECSchema from model and store it in local class
        /// </summary>
        private void LoadSchemaFromModel()
        {
            try
            {
                // The version suffix is fixed: a SchemaName of Roads gives Roads.01.00, whatever
                // SchemaMajorVersion and SchemaMinorVersion hold.
                string schemaName = this.SchemaName + ".01.00";
                XmlInstanceECSchema schemaHelper = new XmlInstanceECSchema();

                // If the lookup or cast throws, only a message is shown and myECSchema keeps its
                // previous value, which may be null.
                myECSchema = (ECSchema)schemaHelper.GetLoadedSchema(schemaName);
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "LoadSchemaFromModel: " + e.Message);
            }
        }

       
    }
}
