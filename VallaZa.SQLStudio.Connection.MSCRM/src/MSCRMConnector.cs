/*
 * Connects the SQL Studio shell to a CRM organization service: it holds the connection details,
 * runs query documents, browses metadata and offers IntelliSense. Every path that talks to the
 * server goes through the lazily built Cache property. That property parses the current connection
 * string into a CrmConnection and wraps an organization service in a MetadataCacheAsync. Query
 * runs build an ExecutionManager and StatementContext per call and hand them a RemoteExecutor over
 * that cache; the file variant only swaps in a file results handler. The setup form edits a fresh
 * raw ConnectionString, which Reset later clears, so SetupConnection must run before Reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Xml.Serialization;
using Microsoft.Xrm.Client;
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Discovery;
using System.ServiceModel;
using System.IO;
using VallaZa.SQLStudio.Connection.MSCRM.MetadataItems;
using VallaZa.Wpf.Crm2011;
using VallaZa.Wpf.Crm2011.Models;
using VallaZa.Wpf.Crm2011.Models.IMetadata;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.Connection.MSCRM.APIConversion;

namespace VallaZa.SQLStudio.Connection.MSCRM
{
  /// <summary>
  /// XmlInclude lets XmlSerializer handle the MSCRMConnectionDetails instance stored behind
  /// IConnectionString when the connector is serialized.
  /// </summary>
  [XmlInclude(typeof(MSCRMConnectionDetails))]
  public class MSCRMConnector : IConnect, IExecute, IMetadataExplorer, IRemoteExecutorSource, INotifyPropertyChanged
	{
    [XmlIgnore]
    public override string Name
    {
      get { return "MSCRM"; }
    }

		[XmlIgnore]
    public override string ApplicationTitle
    {
      get
      {
        // The as cast yields null if IConnectionString holds some other type.
        var RealConnectionString = this.IConnectionString as MSCRMConnectionDetails;
				// The title falls back in order: an explicit Title, then the first non-null of the
				// url, uri and service uri parts, and finally Name. For example, with no Title and
				// only a uri part, the uri value is shown.
				return RealConnectionString.Title ??
							 ConnectionStringPartListHelper.Find(RealConnectionString.Parts, "url") ?? 
							 ConnectionStringPartListHelper.Find(RealConnectionString.Parts, "uri") ?? 
							 ConnectionStringPartListHelper.Find(RealConnectionString.Parts, "service uri") ?? 
							 Name;
      }
    }

    public MSCRMConnector()
		{
			// Every new connector starts with an empty parts-based details object, so
			// ApplicationTitle and Cache have an object to read.
			IConnectionString = new MSCRMConnectionDetails(true);
		}

    public override System.IO.Stream SyntaxHighlightingConfiguration
    {
      // GetManifestResourceStream returns null if no embedded resource has exactly this name.
      get { return Assembly.GetExecutingAssembly().GetManifestResourceStream("VallaZa.SQLStudio.Connection.MSCRM.sql.xshd"); }
    }

    public bool SupportsDebug
    {
      get { return true; }
    }

    public string LineCommentPrefix
    {
      get { return "--"; }
    }

		/// <summary>
		/// Numbered from zero, so TOKENIZE is 1 and PRINT is 7.
		/// </summary>
		public enum QueryType
    {
      UNKNOWN = 0,
      TOKENIZE,
      SELECT,
      DELETE,
      UPDATE,
      INSERT,
      DECLARE,
      PRINT
    }

    /// <summary>
    /// Created lazily by Cache and never rebuilt, even if IConnectionString changes later.
    /// </summary>
    private MetadataCacheAsync metadataCache;
    /// <summary>
    /// Only assigned by SetupConnection; it is the object the ConnectionForm edits and Reset
    /// clears.
    /// </summary>
    private ConnectionString raw;

    /// <summary>
    /// Service faults are rewrapped with an "MSCRM API: " prefix. Every other exception propagates
    /// unchanged.
    /// </summary>
    public async Task ExecuteDataSet(IDocumentExecutionContext docContext)
    {
      var manager = new ExecutionManager();
      var statement = new StatementContext(docContext);
      try
      {
        await manager.Execute(statement, docContext, new RemoteExecutor(Cache));
      }
      catch (FaultException<OrganizationServiceFault> ex)
      {
        // Only the fault message is kept; the original exception is not attached to the
        // InfoException.
        throw new InfoException("MSCRM API: " + ex.Message);
      }
      catch
      {
        throw;
      }
    }

    public async Task ExecuteDataSetToFile(string FileName, IDocumentExecutionContext docContext)
    {
      var manager = new ExecutionManager();
      var statement = new StatementContext(docContext);
      // The only difference from ExecuteDataSet: results go to the named file instead of the
      // handler the StatementContext starts with.
      statement.ResultsHandler = new FileResultsHandler(FileName);

      try
      {
        await manager.Execute(statement, docContext, new RemoteExecutor(Cache));
      }
      catch (FaultException<OrganizationServiceFault> ex)
      {
        throw new InfoException("MSCRM API: " + ex.Message);
      }
      catch
      {
        throw;
      }
    }

    public override void Reset()
    {
      // Returns the form to its first tab and blanks every credential and organization field; raw
      // is null until SetupConnection has run.
      raw.SelectedTab = 0;
      raw.CallerID = null;
      raw.DeviceId = null;
      raw.DevicePassword = null;
      raw.DiscoveryServiceUrl = null;
      raw.Username = null;
      raw.Domain = null;
      raw.HomeRealmUri = null;
      raw.Organization = null;
      raw.OrganizationFriendlyName = null;
      raw.OrganizationOptions = null;
      raw.OrganizationServiceUrl = null;
      raw.OrganizationUrlName = null;
      raw.OrganizationVersion = null;
      raw.Password = null;
      raw.SelectedOrganizationDetail = null;
      raw.Server = null;
      raw.Url = null;
    }

    public override UserControl SetupConnection()
    {
      // A new raw object on each call, so the form never starts from an earlier session's values.
      raw = new ConnectionString();

      return new ConnectionForm(this.IConnectionString as MSCRMConnectionDetails, raw);
    }

		private IConnectionString _IConnectionString;
		public override IConnectionString IConnectionString
		{
			get
			{
				return _IConnectionString;
			}
			set
			{
				// Reference comparison, so assigning the same instance raises no PropertyChanged.
				if (_IConnectionString != value)
				{
					_IConnectionString = value;
					RaisePropertyChanged("IConnectionString");
				}
			}
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		internal void RaisePropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

    #endregion

    private MetadataCacheAsync Cache
    {
      get
      {
        // Built once on first use (tree, query or IntelliSense). It stays bound to the connection
        // string in effect at that moment.
        if (metadataCache == null)
        {
          CrmConnection connection = CrmConnection.Parse(this.IConnectionString.ConnectionString);

          OrganizationService serv = new Microsoft.Xrm.Client.Services.OrganizationService(connection);

          // The same CrmConnection supplies both the organization service and the service URI
          // handed to the cache.
          metadataCache = new MetadataCacheAsync(connection.ServiceUri.ToString(), serv);
        }
        return metadataCache;
      }
    }

    public async Task<List<IMetadataItem>> ExpandMetadata(IMetadataItem parent)
    {
      if (parent == null)
      {
        // A null parent means the tree root: it yields one Database node labelled "MSCRM" over the
        // shared cache.
        var metaDatabase = new VallaZa.SQLStudio.Connection.MSCRM.MetadataItems.Database(Cache, "MSCRM", this.IConnectionString.ConnectionString);
        return new List<IMetadataItem>(new IMetadataItem[] { metaDatabase });
      }
      else if (parent is IExpand)
      {
        var item = parent as IExpand;
        return await item.Expand();
      }

      // Any other node is a leaf and gets an empty list.
      return new List<IMetadataItem>();
    }

    public bool Schemed
    {
      get { return false; }
    }

    /// <summary>
    /// Keyed by request type plus prefilter and never cleared, so every result, including an empty
    /// one, lasts for the connector's lifetime.
    /// </summary>
    private Dictionary<string, List<Tuple<string, string>>> _intellisenseCache = new Dictionary<string, List<Tuple<string, string>>>();

    public async Task<List<Tuple<string, string>>> IntellisenseOptions(IntellisenseRequest type, string prefilter)
    {
      // TableOrView is folded into Table, so both share one cache entry and return entity names
      // only.
      if (type == IntellisenseRequest.TableOrView) { type = IntellisenseRequest.Table; }

      // For example, a Column request with prefilter "account" gets the key "Columnaccount".
      var key = type.ToString() + prefilter;

      if (!_intellisenseCache.ContainsKey(key))
      {
        var temp = new List<Tuple<string, string>>();

        var allMetadata = await Cache.GetAllEntityMetadata();

        // View requests enter both branches, so they list entities and, on an exact prefilter
        // match, that entity's attributes as well.
        if (type == IntellisenseRequest.View || type == IntellisenseRequest.Table)
        {
          temp.AddRange(allMetadata.Select(g => new Tuple<string, string>(g.LogicalName, g.DisplayName)));
        }

        if (type == IntellisenseRequest.View || type == IntellisenseRequest.Column)
        {
          // look for an exact match
          if (!String.IsNullOrEmpty(prefilter))
          {
            // Attributes load only when the prefilter matches an entity's logical name through Is;
            // otherwise the column list stays empty, and that empty result is cached.
            var first = allMetadata.FirstOrDefault(g => g.LogicalName.Is(prefilter));
            if (first != null)
            {
              var item = await Cache.GetEntityDetails(first.LogicalName);

              // Plain attributes: those not derived from another attribute, excluding virtual
              // ones.
              var one = item.Atributes.Where(g => g.AttributeOf == null && g.AttributeTypeCode != AttributeTypeCode.Virtual).Select(g => new Tuple<string, string>(g.LogicalName, g.DisplayName));

              // Owner, lookup, picklist, status and customer attributes also get a "<name>.name"
              // entry, for example ownerid.name, with the same display name.
              var two = item.Atributes.Where(g => g.AttributeOf == null)
                                      .Where(g => g.AttributeTypeCode == AttributeTypeCode.Owner || g.AttributeTypeCode == AttributeTypeCode.Lookup || g.AttributeTypeCode == AttributeTypeCode.Picklist || g.AttributeTypeCode == AttributeTypeCode.Status || g.AttributeTypeCode == AttributeTypeCode.Customer)
                                      .Select(g => new Tuple<string, string>(g.LogicalName + ".name", g.DisplayName));

              // Union drops tuples that are equal by value, so a pair present in both sets is
              // listed once.
              temp.AddRange(one.Union(two));

            }
          }
        }

        _intellisenseCache[key] = temp;
      }

      // Every caller with the same key receives the same cached list instance.
      return await Task.FromResult(_intellisenseCache[key]);
    }

		IRemoteExecutor IRemoteExecutorSource.IRemoteExecutor()
		{
			// Each call gets a new executor over the shared cache.
			return new RemoteExecutor(Cache);
		}
	}
}
