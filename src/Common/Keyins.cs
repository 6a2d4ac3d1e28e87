/*
 * Static handlers for the add-in's key-in commands, each receiving the key-in's unparsed argument
 * text. Most handlers act on Globals.ActiveMap and report an error through DgnHelper.ShowMessage
 * when no map is active. Globals.IsFdoFormOpen is shared state that keeps the dialog handler from
 * creating another FDO form while it is set. Read chooses layers into FDOHelper.MapLayers before
 * calling FDOHelper.LoadCurrentMap. The licence handlers pass their work to Helper and turn its
 * results into messages, and Capabilities opens a connection, lists one category and then closes
 * it.
 */
using System;
using System.Collections.Generic;
using Bentley.Windowing;

using FDOAddIn.Common;
using FDOAddIn.MS32;
using Bentley.ECObjects.Schema;

namespace FDOAddIn.Common
{
    public sealed class Keyins
    {
        /// <summary>
        /// A form is built only while the flag is false, and the flag is set after Show. Nothing in
        /// this class clears it, so clearing it is left to other code.
        /// </summary>
        public static void CmdDialog(string unparsed)
        {
            if (!Globals.IsFdoFormOpen)
            {
                FrmFDO dialog = new FrmFDO();
                dialog.NETDockable = true;
                dialog.AttachAsTopLevelForm(FDOAddIn.Instance(), false); // Don't activate on show
                // Registers the form with MicroStation's window manager as a floating dock panel,
                // and the next line stops it from docking horizontally.
                var panel = WindowManager.GetForMicroStation().DockPanel(dialog, dialog.Name, dialog.Text, DockLocation.Floating);
                panel.CanDockHorizontally = false;
                dialog.Show();
                Globals.IsFdoFormOpen = true;
            }
        }

        public static void CmdRead(string unparsed)
        {
            if (Globals.ActiveMap != null)
            {
                // The layers last chosen with Read while they belong to the active map, else the
                // active map's selected layers.
                System.Collections.ArrayList mapLayers = new System.Collections.ArrayList();
                System.Collections.ArrayList selectedLayers = new System.Collections.ArrayList();
                // One pass collects every layer for the membership test below and the selected
                // layers as a fallback.
                foreach (MapLayer layer in Globals.ActiveMap)
                {
                    mapLayers.Add(layer);
                    if (layer.IsSelected)
                        selectedLayers.Add(layer);
                }
                bool lastChosen = FDOHelper.MapLayers != null;
                if (lastChosen)
                {
                    // lastChosen stays true only if every previously chosen layer is still in the
                    // active map. For example, if one of three earlier layers has been removed, it
                    // becomes false and the current selection replaces the old list. An empty
                    // earlier list leaves it true, so that list is kept.
                    foreach (MapLayer layer in FDOHelper.MapLayers)
                        lastChosen = lastChosen && mapLayers.Contains(layer);
                }
                if (!lastChosen)
                    FDOHelper.MapLayers = selectedLayers;
                FDOHelper.LoadCurrentMap();
            }
            else
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "This command requires an activ map");
            }
        }

        public static void CmdWrite(string unparsed)
        {
            // Every call reports this error and writes nothing.
            DgnHelper.ShowMessage(MessagePriority.Error, "Command not implemented for V8i, try the CONNECT version.");
        }

        public static void CmdConnect(string unparsed)
        {
            if (Globals.ActiveMap != null)
            {
                Globals.ActiveMap.OpenAllConnections();
            }
            else
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "This command requires an activ map");
            }
        }

        public static void CmdAbout(string unparsed)
        {
            FrmAbout dialog = new FrmAbout();
            dialog.AttachAsTopLevelForm(FDOAddIn.Instance(), true);
            dialog.Show();
        }

        public static void CmdUpdateLicence(string unparsed)
        {
            // The raw argument text is passed as the licence value. The restart notice appears
            // only when Helper returns true.
            if (Helper.UpdateLicValue(unparsed))
                DgnHelper.ShowMessage(MessagePriority.Information, "MicroStation has to be restarted to reflect license changes", "", MessageAlert.Dialog);
        }

        public static void CmdShowLicense(string unparsed)
        {
            bool isWriter = false;
            // The status picks the message: 0 shows the licence key, 1 marks a demo, 2 an expired
            // demo, and any other value an illegal licence. isWriter chooses between the Reader
            // and Reader/Writer labels.
            int status = Helper.IsLicensed(false, out isWriter);

            string writer = (isWriter) ? "Reader/Writer" : "Reader";
            switch (status)
            {
                case 0:
                    DgnHelper.ShowMessage(MessagePriority.Information, "MicroStation FDO " + writer + "\n\nLicense key: <" + Helper.GetCurrentLicense() + ">", string.Empty, MessageAlert.Dialog);
                    break;
                case 1:
                    DgnHelper.ShowMessage(MessagePriority.Information, "MicroStation FDO " + writer + " - DEMO VERSION", string.Empty, MessageAlert.Dialog);
                    break;
                case 2:
                    DgnHelper.ShowMessage(MessagePriority.Information, "MicroStation FDO " + writer + " - DEMO VERSION\n\nDEMO EXPIRED", string.Empty, MessageAlert.Dialog);
                    break;
                default:
                    DgnHelper.ShowMessage(MessagePriority.Information, "MicroStation FDO " + writer + " - NOT LICENSED!\n\nIllegal license: <" + Helper.GetCurrentLicense() + ">", string.Empty, MessageAlert.Dialog);
                    break;
            }
        }

        public static void CmdGenerate(string unparsed)
        {
            Helper.Generate(unparsed);
        }

        public static void CmdCapabilities(string unparsed)
        {
            // Null is treated as empty so the ToUpperInvariant calls below do not throw. Empty
            // text then reaches the parameter error.
            if (unparsed == null)
                unparsed = String.Empty;
            if (Globals.ActiveMap != null)
            {
                string connection = null;
                if (Globals.ActiveMap.Connections.Count > 0)
                {
                    // The loop keeps only the last key, so the connection enumerated last is the
                    // one used. If the map has no connections, nothing is shown at all.
                    foreach (KeyValuePair<string, ConnectionInfo> kvp in Globals.ActiveMap.Connections)
                    {
                        connection = kvp.Key;
                    }
                    ConnectionInfo ci = Globals.ActiveMap.GetConnectionInfo(connection);
                    if (ci != null)
                    {
                        ci.OpenConnection();
                        // Matching ignores case, so "geo" works, but it does not trim, so " GEO"
                        // falls through to the error.
                        if (unparsed.ToUpperInvariant().Equals("GEO"))
                            Capabilities.ListGeometricCapabilities(ci.FDOConnection);
                        else if (unparsed.ToUpperInvariant().Equals("CONNECT"))
                            Capabilities.ListConnectionCapabilities(ci.FDOConnection);
                        else if (unparsed.ToUpperInvariant().Equals("COMMANDS"))
                            Capabilities.ListCommandCapabilities(ci.FDOConnection);
                        else if (unparsed.ToUpperInvariant().Equals("SCHEMA"))
                            Capabilities.ListSchemaCapabilities(ci.FDOConnection);
                        else if (unparsed.ToUpperInvariant().Equals("SPATIAL"))
                            SpatialContext.GetSpatialContext(ci.FDOConnection);
                        else
                            DgnHelper.ShowMessage(MessagePriority.Error, "The command needs a parameter (GEO, CONNECT, COMMANDS, SCHEMA, SPATIAL");
                        // The connection is closed after whichever branch ran, including the error
                        // branch for an unknown parameter.
                        ci.FDOConnection.Close();
                    }
                    else
                    {
                        // Reached when the map has no connection info under the chosen key.
                        DgnHelper.ShowMessage(MessagePriority.Error, "No active connection");
                    }
                }
            }
            else
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "This command requires an activ map");
            }
        }

        public static void CmdTest(string unparsed)
        {
        }
    }
}
