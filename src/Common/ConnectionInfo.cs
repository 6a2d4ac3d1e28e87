using System;
using System.Collections.Generic;
using System.Linq;
using OSGeo.FDO.Connections;
using FDOAddIn.MS32;

namespace FDOAddIn.Common
{
    /// <summary>
    /// Connection Holder class
    /// </summary>
    public class ConnectionInfo
    {
        #region Members

        /// <summary>
        /// Holds the string last built by GetConnectString or passed to SetConnectString.
        /// OpenConnection and VerifyConnection hand this field to ConnectionHandler.OpenConnection,
        /// so it must already be filled by then.
        /// </summary>
        private string connectString;

        #endregion

        #region Properties

        // The FDO connection, use this to work with FeatureServices
        public IConnection FDOConnection { get; set; }

        // The connection dictionary, this hold all the info about the connection provider and connection string.
        public Dictionary<string, string> ConnectionParams { get; set; }

        // Name for the connection, only used in the connection dictionary.
        public string Name { get; set; }

        // Provider, only the name.
        public string Provider { get; set; }

        #endregion

        #region Constructor

        public ConnectionInfo(string connectionName)
        {
            Name = connectionName;
        }

        #endregion

        #region FDO Connection String Methods

        // Add a parameter and value to the dictionary
        // If already exists remove it first
        public void AddParameter(string parameter, string value)
        {
            // Created on first use with a case-insensitive comparer, so "password" and "Password"
            // are the same key.
            if (ConnectionParams == null)
                ConnectionParams = new Dictionary<string, string>(System.StringComparer.InvariantCultureIgnoreCase);

            // Remove before Add makes the last value win; Dictionary.Add alone would throw on a
            // repeated key.
            if (ConnectionParams.ContainsKey(parameter))
                // If the same remove and set it
                ConnectionParams.Remove(parameter);

            ConnectionParams.Add(parameter, value);
        }

        // Get a parameter value from the dictionary
        // Returns null if the parameter is not present, an empty string if its value is null.
        public string GetParameter(string parameter)
        {
            string value = null;

            // A missing parameter returns null, which is different from a stored null value
            // (returned as an empty string).
            if (ConnectionParams != null && ConnectionParams.ContainsKey(parameter))
            {
                ConnectionParams.TryGetValue(parameter, out value);

                if (value == null)
                    value = string.Empty;
            }

            return value;
        }
        
        // Get the FDO connection string as a string
        // Fire up the password dialog if the provider requires one.
        public string GetConnectString()
        {
            // Each pair becomes "key=value;" in dictionary order, for example Username=u and
            // Service=s give "Username=u;Service=s;". With no parameters the previous string
            // (possibly null) is returned unchanged.
            if (ConnectionParams != null && ConnectionParams.Count > 0)
            {
                // Init
                connectString = string.Empty;

                // Build the connection string
                foreach (var param in ConnectionParams)
                    connectString += param.Key + "=" + param.Value + ";";

                // Did the Connection Manager ask for a password or did we fill it in manually?
                if (IsPasswordRequired(Provider) && !ConnectionParams.ContainsKey("Password"))
                {
                    // Try to get the password
                    string password = Helper.GetPassword(Name);

                    // Add password to dictionary and to the string
                    AddParameter("Password", password);
                    connectString += "Password=" + password + ";";
                }
            }

            return connectString;
        }

        // Fill the connection dictionary using the given connection string
        public void SetConnectString(string conString)
        {
            connectString = conString;

            string[] connParams = connectString.Split(';');

            // Clearing keeps the existing comparer; when the dictionary is still null,
            // AddParameter creates it.
            if (ConnectionParams != null)
                // Clear the dictionary if not empty
                ConnectionParams.Clear();

            // Break the connection string and fill the dictionary with the parameters
            for (int i = 0; i < connParams.Length; i++)
            {
                // Only the first '=' splits, so a value may itself hold '='.
                var paramValue = connParams[i].Split(new[] { '=' }, 2);

                // Pairs with an empty name or empty value, and segments without '=', are left out
                // of the dictionary.
                if (paramValue.Length == 2 && paramValue[0].Length > 0 && paramValue[1].Length > 0)
                    AddParameter(paramValue[0].Trim(' '), paramValue[1].Trim(' '));
            }
        }

        /// <summary>
        /// Make a unique name using the following dictionary params
        /// User, Datastore, file or service
        /// Called by CheckForExistingConnection new connection will be the part of the message in the dialog
        /// </summary>
        public void CreateUniqueConnectionName()
        {
            // Set a unique name
            if (ConnectionParams != null && ConnectionParams.Count > 0)
            {
                // Split on the first .
                string fdoProvider = Provider.Split('.')[1];
                
                string user = "NoUser";
                string dataStore = "NoDataStore";
                string service = "NoService";
                string name = null;

                // OK try to set something usefull :-)
                ConnectionParams.TryGetValue("Username", out user);
                ConnectionParams.TryGetValue("DataStore", out dataStore);
                ConnectionParams.TryGetValue("Service", out service); 

                // For shapefiles change the message
                if (fdoProvider.Equals("SHP", StringComparison.CurrentCultureIgnoreCase))
                {
                    string fileName;

                    // The lowercase key matches only because the dictionary built by AddParameter
                    // ignores case.
                    if (ConnectionParams.TryGetValue("defaultfilelocation", out fileName))
                        service = System.IO.Path.GetFileName(fileName);
                    else
                        service = "UnknownFile";
                }

                // For extra uniqueness add some numbers at the end
                System.Random rand = new Random();
                // Gives 1 to 999, padded by "D4" to four digits, e.g. 42 becomes "0042".
                int randomNumber = rand.Next(1, 1000);

                // Split off the provider part for the connection manager and the number
                name = fdoProvider + "." + user + "." + dataStore + "." + service + "." + randomNumber.ToString("D4");

                // Sometimes there are dots messing stuff up :-)
                name = name.Replace("...", ".");
                // Missing parameters concatenate as empty text and leave runs of dots. For
                // example, SHP with no user or datastore, service roads.shp and number 7 gives
                // "SHP...roads.shp.0007", which becomes "SHP.roads.shp.0007".
                name = name.Replace("..", ".");

                // Set name
                Name = name;
            }
        }

        /// <summary>
        /// Chek if connection is complete
        /// Connection string fields are not empty, connection open?
        /// </summary>
        public bool FullConnectionString()
        {
            bool fullString = false;

            // A complete connection also needs a created FDO connection; any parameter with an
            // empty value makes the result false.
            if (FDOConnection != null && ConnectionParams != null && ConnectionParams.Count > 0)
            {
                fullString = true;

                // Are all the setting filled?
                foreach (var param in ConnectionParams)
                {
                    // Empty string
                    if (param.Value.Length == 0)
                        fullString = false;
                }
            }

            return fullString;
        }

        /// <summary>
        /// A fast check if a name is from an imported dgn
        /// </summary>
        public bool IsDgnProvider()
        {
            return IsDgnProvider(Provider);
        }

        /// <summary>
        /// A fast check if a name is from an imported dgn
        /// </summary>
        public static bool IsDgnProvider(string provider)
        {
            bool isDgn = false;

            if (provider != null)
            {
                // Only these two names count as DGN; a null provider is never DGN.
                if (provider.Equals(Globals.ProviderDgnFile, StringComparison.CurrentCultureIgnoreCase) ||
                    provider.Equals(Globals.ProviderDgnRaster, StringComparison.CurrentCultureIgnoreCase))
                    isDgn = true;
            }

            return isDgn;
        }
        
        /// <summary>
        /// Ask the connection manager if there is a password requirement for the provider
        /// </summary>
        public static bool IsPasswordRequired(string provider)
        {
            bool result = false;
                        
            // Errors are shown and turned into false, so callers never see an exception from this
            // check.
            try
            {
                // No connection created for DGN
                if (IsDgnProvider(provider))
                    return result;

                IConnection conn = ConnectionHandler.FDOManager.CreateConnection(provider);

                if (conn == null)
                    DgnHelper.ShowMessage(MessagePriority.Error, "IsPasswordRequired: Cannot create a connection");
                else
                {
                    IConnectionPropertyDictionary connectionProperties = conn.ConnectionInfo.ConnectionProperties;

                    foreach (string name in connectionProperties.PropertyNames)
                    {
                        // The password field is always called password :-)
                        if (connectionProperties.GetLocalizedName(name).ToLower().TrimEnd()
                            .Equals("password"))
                            result = true;
                    }

                    // The connection exists only to read its property names and is closed right
                    // away.
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "IsPasswordRequired: " + e.Message);
            }

            return result;
        }

        // Create an fdo connection using the given provider string
        public void Connect(string provider)
        {
            Provider = provider;

            Connect();
        }

        /// <summary>
        /// Create an fdo connection using the current provider string
        /// The provider test is to avoid side effects in the easy dgn mode.
        /// In the easy mode extra file selection causes this routine to be called with dgn provider
        /// </summary>
        public void Connect()
        {
            try
            {
                // For DGN providers FDOConnection keeps its previous value. Failures are only
                // shown, so after an error FDOConnection is also unchanged.
                if (Provider.Length > 0 && !IsDgnProvider())
                {
                    DgnHelper.ShowMessage(MessagePriority.Debug, "Connect: Connection to provider: " + Provider);
                    FDOConnection = ConnectionHandler.FDOManager.CreateConnection(this.Provider);
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "Connect: " + e.Message);
            }
        }

        // Make the current connection

        // True => connection was made and provider and connectString are filled
        // False => connection not made, sorry

        /// <summary>
        /// Show the add connection dialog
        /// The user must fill out the connection string, the result will be a connection or null.
        /// If the connection is not complete show the dialog for the given provider.
        /// </summary>
        public bool OpenConnection()
        {
            // DGN connections return true without any FDO connection being opened.
            bool result = false;
     
            // For dgn connection is faked
            if (this.IsDgnProvider())
                return true;

            // If connection string not complete then show dialog again
            if (!FullConnectionString())
            {
                // Create the Add Connection Dialog for FDO connections
                var addFrm = new FrmConnect();

                addFrm.ConnectionInfo = this;

                // When the dialog is cancelled, false is returned and this object is left as it
                // was.
                if (addFrm.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return result;

                // Update connection info
                this.Provider = addFrm.ConnectionInfo.Provider;
                // Rebuilds the dictionary and the connectString field from the dialog's string,
                // which is then used below.
                this.SetConnectString(addFrm.ConnectionInfo.connectString);
                this.FDOConnection = addFrm.ConnectionInfo.FDOConnection;
            }

            result = ConnectionHandler.OpenConnection(this.FDOConnection, connectString);
        
            return result;
        }

        /// <summary>
        /// Open and close connection quickly
        /// </summary>
        public bool VerifyConnection()
        {
            bool result = false;

            try
            {
                // Ok then try to connect
                if (FullConnectionString())
                {
                    // Init fdo connection from provider
                    Connect();

                    if (FDOConnection != null)
                    {
                        // Open and immediately close, NO schema read and thus no data read
                        ConnectionHandler.OpenConnection(FDOConnection,connectString);

                        // Success is judged by the connection state, not by what OpenConnection
                        // returned.
                        if (FDOConnection.ConnectionState == ConnectionState.ConnectionState_Open)
                        {
                            // Closed again so verifying leaves no connection open.
                            FDOConnection.Close();
                            result = true;
                        }
                    }
                }
            }
            catch(Exception e)
            { 
                DgnHelper.ShowMessage(MessagePriority.Error, "VerifyConnection: " + e.Message);
                // Unlike Connect, the error is rethrown after being shown.
                throw;
            }
            
            return result;
        }

        /// <summary>
        /// Check if current connection duplicates an older one
        /// Only for DB type connections
        /// </summary>
        public bool IsDuplicate(ConnectionInfo newConnection)
        {
            // Handle all params in current connection
            foreach (var param in ConnectionParams)
            {
                // Every key of this connection must exist in the other one with an equal value,
                // ignoring case. Extra keys in the other connection are ignored, so
                // a.IsDuplicate(b) can differ from b.IsDuplicate(a). With no parameters here the
                // result is true.
                if (newConnection.ConnectionParams.ContainsKey(param.Key))
                {
                    string value;

                    // If value incorrect return
                    if (newConnection.ConnectionParams.TryGetValue(param.Key, out value))
                        if (!value.Equals(param.Value,StringComparison.CurrentCultureIgnoreCase))
                            return false;
                }
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Ask feature server for a schema class dictionary
        /// </summary>
        public OSGeo.FDO.Schema.ClassCollection GetSchemaClasses()
        {
            return ConnectionHandler.DescribeSchema(FDOConnection);
        }
        #endregion
    }
}
