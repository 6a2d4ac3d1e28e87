using System;
using System.Collections;

using FDOAddIn.MS32;

namespace FDOAddIn.Common
{
    /// <summary>
    /// Reading: the layers, spatial constraint and map view chosen last, and their reading
    /// into the output model.
    /// </summary>
    public static class FDOHelper
    {
        public static MSSpatialConstraint CurrentSpatialConstraint { get; set; }
        public static string CurrentMapView { get; set; }
        public static ArrayList MapLayers { get; set; }

        /// <summary>
        /// Reads MapLayers from the active map's connections, after the license check. Each layer
        /// only gets its level when Globals.CreateLayersOnly is set. The connections are closed
        /// afterwards.
        /// </summary>
        public static void LoadCurrentMap()
        {
            if (!Helper.CheckBeforeStart())
                return;

            Map map = Globals.ActiveMap;
            try
            {
                map.OpenAllConnections();
                DgnHelper.CreateModel(Globals.OutputModelName, true);

                Globals.AttributeHandler = new ECAttributeHandler();
                Globals.AttributeHandler.CreateSchema(Globals.INSTANT_SCHEMA_NAME);
                Globals.AttributeHandler.CreateClassDefinitions(MapLayers);

                Reader reader = new Reader();
                reader.SqlWhere = map.GlobalSql;
                reader.SpatialConstraint = CurrentSpatialConstraint;
                if (CurrentMapView != null)
                    reader.MapView = MapViewHandler.GetMapView(CurrentMapView);
                string spatialFilter = DgnHelper.CreateSpatialQuery(CurrentSpatialConstraint, reader.MapView);

                foreach (MapLayer mapLayer in MapLayers)
                {
                    if (Globals.CreateLayersOnly)
                        DgnHelper.CreateLevel(mapLayer);
                    else
                        reader.Read(mapLayer, spatialFilter);
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "LoadCurrentMap: " + e.Message);
            }
            finally
            {
                map.CloseAllConnections();
            }
        }
    }
}
