/*
 * Holds the add-in's shared constants and mutable static settings, and InitiateFDO fills those
 * settings from configuration variables. InitiateFDO first records the writer flag from the
 * license check. It then makes sure FDO_MAP_LIST_DIR exists and overrides the field defaults for
 * each optional variable that is defined. Any variable left undefined keeps its initializer value,
 * so InitiateFDO must run before other code reads these fields.
 */
using System;
using System.Windows.Forms;
using FDOAddIn.MS32;
using OSGeo.FDO.Geometry;

namespace FDOAddIn.Common
{
    public sealed class Globals
    {
        /// <summary>
        /// Helper encrypts and decrypts stored data-source passwords with this seed, so values
        /// already in the registry depend on it staying the same.
        /// </summary>
        public const string PwdSeed = "<PASSWORD_SEED>";
        public const System.UInt16 MSApplicationId = 12345;
        public const string MSApplicationName = "FDO";

        public const string ProviderDgnFile = "DgnFile";
        public const string ProviderDgnRaster = "DgnRaster";
        public const string INSTANT_CONNECTION_NAME = "Instant Connection";
        public const string INSTANT_MAP_NAME = "Instant Map";
        public const string INSTANT_SCHEMA_NAME = "FDO_Instant_Schema";
        public const string UNTITLED_FILE = "Untitled";
        public const string HISTORY_FILE = "FDO_history.log";
        public const string PRIMARY_KEY_FILE = "FDO_pk.log";
        public const string DELETE_KEY_FILE = "FDO_deleted.log";

        /// <summary>
        /// Static and shared by all callers; it stays null until some other code assigns a map.
        /// </summary>
        public static Map ActiveMap = null;
        public static string OutputModelName = "Default";
        public static bool ClearOutputModel = true;
        public static AttributeHandler AttributeHandler = null;
        public static OSGeo.FDO.Geometry.FgfGeometryFactory GeometryFactory = null;
        public static bool AutoIncrementColor = true;
        public static IndexColorMode UseIndexColor = IndexColorMode.NotUsed;
        /// <summary>
        /// Auto-property with no initializer, so it holds the enum's zero value unless
        /// FDO_USE_ATTRIBUTES is defined.
        /// </summary>
        public static AttributesUsage UseAttributes { get; set; }
        public static bool CreateLayersOnly = false;
        public static bool RawRead = false;
        public static bool UseSchemaName = false;
        public static bool IsFdoFormOpen = false;
        public static bool RotateTextReadable = false;
        public static int ViewRefreshInterval = 0;

        /// <summary>
        /// Set by InitiateFDO from the isWriter output of Helper.IsLicensed.
        /// </summary>
        public static bool IsWriter = false;
        /// <summary>
        /// Set by Helper.CheckBeforeStart. It is assigned even when the license check fails, in
        /// which case it is false.
        /// </summary>
        public static bool UseWriter = false;

        public static void InitiateFDO()
        {
            bool isWriter = false;
            // The return code is ignored here and only the writer flag is kept. Passing false
            // means no first-use key is created.
            Helper.IsLicensed(false, out isWriter);
            IsWriter = isWriter;

            // FDO_MAP_DIR is copied only when FDO_MAP_LIST_DIR is missing, and its value is read
            // in expanded $(...) form. If neither variable exists, only a warning is shown.
            if (!DgnHelper.IsCfgVariableDefined("FDO_MAP_LIST_DIR"))
            {
                if (DgnHelper.IsCfgVariableDefined("FDO_MAP_DIR"))
                {
                    string mapDir = DgnHelper.GetCfgVariable("$(FDO_MAP_DIR)");
                    DgnHelper.AddConfigurationVariable("FDO_MAP_LIST_DIR", mapDir);
                }
                else
                {
                    DgnHelper.ShowMessage(MessagePriority.Warning, "Configuration variable FDO_MAP_DIR must be defined");
                }
            }
            if (DgnHelper.IsCfgVariableDefined("FDO_USE_ATTRIBUTES"))
            {
                // A non-numeric value falls back to Always. The other numeric lookups below have
                // no such catch, so a bad value there throws out of InitiateFDO.
                try
                {
                    Globals.UseAttributes = (AttributesUsage)System.Convert.ToInt32(DgnHelper.GetCfgVariable("FDO_USE_ATTRIBUTES"));
                }
                catch
                {
                    Globals.UseAttributes = AttributesUsage.Always;
                }
            }
            if (DgnHelper.IsCfgVariableDefined("FDO_USE_INDEX_COLOR"))
            {
                Globals.UseIndexColor = (IndexColorMode)System.Convert.ToInt32(DgnHelper.GetCfgVariable("FDO_USE_INDEX_COLOR"));
            }
            if (DgnHelper.IsCfgVariableDefined("FDO_VIEW_UPDATE_INTERVAL"))
            {
                Globals.ViewRefreshInterval = System.Convert.ToInt32(DgnHelper.GetCfgVariable("FDO_VIEW_UPDATE_INTERVAL"));
            }
            // Only the presence of the variable is checked; its value is never read.
            if (DgnHelper.IsCfgVariableDefined("FDO_ROTATE_TEXT"))
            {
                Globals.RotateTextReadable = true;
            }
            if (DgnHelper.IsCfgVariableDefined("FDO_OUTPUT_MODEL"))
            {
                Globals.OutputModelName = DgnHelper.GetCfgVariable("FDO_OUTPUT_MODEL");
            }
            if (DgnHelper.IsCfgVariableDefined("FDO_CLEAR_OUTPUT_MODEL"))
            {
                // Any nonzero integer clears the model. For example, "0" keeps existing content
                // and "2" clears it.
                Globals.ClearOutputModel = System.Convert.ToInt32(DgnHelper.GetCfgVariable("FDO_CLEAR_OUTPUT_MODEL")) != 0;
            }
        }
    }
}
