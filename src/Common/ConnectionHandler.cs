/*
 * Finds installed FDO providers and opens connections through them. The static constructor fetches
 * the connection manager and provider registry once. LoadProviders reads the providers from that
 * registry, and GetInstalledProvider matches a name against them. The OpenConnection overloads and
 * DescribeSchema work on a connection the caller supplies.
 */
namespace FDOAddIn.Common
{
  using System;
  using OSGeo.FDO;
  using OSGeo.FDO.ClientServices;
  using OSGeo.FDO.Connections;
  using OSGeo.FDO.Commands.Schema;
  using OSGeo.FDO.Schema;
  using global::FDOAddIn.MS32;

  public static class ConnectionHandler
  {
    /// <summary>
    /// Provides utility object to manage 
    /// </summary>
    public static IConnectionManager FDOManager {get; set;}

    /// <summary>
    /// Provides Registry object
    /// </summary>
    public static IProviderRegistry FDORegistry {get; set;}

    /// <summary>
    /// Static construtor of ConnectionHandler() - gets the connection manager and provider registry.
    /// </summary>
    static ConnectionHandler()
    {
      //Get local installed providers
      try
      {
        // Each lookup has its own try, so a failure here still lets the registry be fetched; the
        // failed property stays null.
        FDOManager = FeatureAccessManager.GetConnectionManager();
      }
      catch (System.Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "ConnectionHandler GetConnectionManager(): " + ex.Message);
      }

      try
      {
        FDORegistry = FeatureAccessManager.GetProviderRegistry();
      }
      catch (System.Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "ConnectionHandler GetProviderRegistry(): " + ex.Message);
      }
    }

    public static ProviderCollection LoadProviders()
    {
      ProviderCollection providers=null;
      try
      {
        // A null registry, left by a failed lookup in the static constructor, gives an error
        // message and a null result instead of an exception.
        if (FDORegistry == null)
        {
          DgnHelper.ShowMessage(MessagePriority.Error, "LoadProviders: FDORegistry is null");
        }
        else
        {
          providers = FDORegistry.GetProviders();
        }
        return providers;
      }
      catch (OSGeo.FDO.Common.Exception fdoEx)
      {
        // FDO exceptions are caught ahead of the general ones; both end in a message box and a
        // null return.
        System.Windows.Forms.MessageBox.Show("LoadProviders: " + fdoEx.Message);
      }
      catch (System.Exception ex)
      {
        System.Windows.Forms.MessageBox.Show("LoadProviders: " + ex.Message);
      }
      return null;
    }//End LoadProviders

    public static string GetInstalledProvider(string mapProvider)
    {
      try
      {
        // At most three parts are kept, so the third holds the rest of the name. For
        // "OSGeo.SDF.3.3" the prefix becomes "OSGeo.SDF". An installed "OSGeo.SDF.3.5" then
        // matches because its first nine characters equal the prefix case-insensitively, and the
        // first match in collection order is returned. A name without two dots returns null.
        string[] tokens = mapProvider.Split(new char[] { '.' }, 3);
        if (tokens.Length == 3)
        {
          mapProvider = tokens[0] + "." + tokens[1];

          ProviderCollection providers = LoadProviders();
          foreach (OSGeo.FDO.ClientServices.Provider provider in providers)
          {
            string providerName = provider.Name;
            // Only names longer than the prefix are compared, so a provider named exactly the
            // prefix never matches.
            if (providerName.Length > mapProvider.Length)
            {
              providerName = provider.Name.Substring(0, mapProvider.Length);
              if (mapProvider.Equals(providerName, StringComparison.CurrentCultureIgnoreCase))
              {
                return provider.Name;
              }
            }
          }
        }
      }
      catch (System.Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "GetInstalledProvider: " + ex.Message);
      }
      return null;
    }// End GetInstalledProvider()
    
    /// <summary>
    /// Opens only a closed connection, using the string the ConnectionInfo builds. The success flag
    /// is dropped, and exceptions from the other overload reach the caller.
    /// </summary>
    public static void OpenConnection(ConnectionInfo conInfo)
    {
      if (conInfo.FDOConnection.ConnectionState == ConnectionState.ConnectionState_Closed)
      {
        ConnectionHandler.OpenConnection(conInfo.FDOConnection, conInfo.GetConnectString());
      }      
    }

    public static bool OpenConnection(IConnection myFDOConnection, string connectStr)
    {
      bool retVal = false;
      try
      {
        // The connection string is set before Open; the result is true only if the state reads
        // Open afterwards.
        myFDOConnection.ConnectionString = connectStr;
        myFDOConnection.Open();
        if (myFDOConnection.ConnectionState == ConnectionState.ConnectionState_Open)
        {
          retVal = true;
        }
      }
      catch (OSGeo.FDO.Common.Exception fdoEx)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "OpenConnection: " + fdoEx.Message);
        // The error is shown, then rethrown with its original stack trace.
        throw;
      }
      catch (Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "OpenConnection: " + ex.Message);
        throw;
      }

      return retVal;
    } // OpenConnection()

    /// <summary>
    /// Returns the classes of all schemas of the connection, or null after an error message.
    /// </summary>
    public static ClassCollection DescribeSchema(IConnection connection)
    {
      try
      {
        IDescribeSchema describeSchema = (IDescribeSchema)connection.CreateCommand(OSGeo.FDO.Commands.CommandType.CommandType_DescribeSchema);
        ClassCollection classes = null;
        // The first schema's Classes collection becomes the result, and classes from later schemas
        // are added to it; with no schemas the method returns null without any message.
        foreach (FeatureSchema schema in describeSchema.Execute())
        {
          if (classes == null)
          {
            classes = schema.Classes;
          }
          else
          {
            foreach (ClassDefinition classDefinition in schema.Classes)
            {
              classes.Add(classDefinition);
            }
          }
        }
        return classes;
      }
      catch (OSGeo.FDO.Common.Exception fdoEx)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "DescribeSchema: " + fdoEx.Message);
      }
      catch (Exception ex)
      {
        DgnHelper.ShowMessage(MessagePriority.Error, "DescribeSchema: " + ex.Message);
      }
      return null;
    } // DescribeSchema()
  }
}
