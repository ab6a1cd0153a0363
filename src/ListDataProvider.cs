using System;
using System.Diagnostics;
using System.Collections;
using System.Data;
using System.Collections.Specialized;
using System.Security;
using System.Resources;

using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

using Sage.Business.AOF;
using Sage.Business.CRE;
using Sage.Windows.Forms.CRE.Controls;
using Sage.Data.CRE;
using Sage.Data.MetaData;

namespace Sage.Windows.Forms.CRE.Shared
{
	/// <summary>
	/// Supplies drop-down rows from an entity service command and column widths, formats and sort
	/// order from the metadata of SourceTableName. Rows are fetched on first use and cached until
	/// Requery.
	/// </summary>
	public class ListDataProvider : System.ComponentModel.Component, IListDataProvider
	{

		/// <summary>
		/// Filled lazily by GetData on first read of GridDataSource. It stays null if Command
		/// matches neither command form.
		/// </summary>
		private System.Data.DataTable _table = null;
		/// <summary>
		/// Separate cache used by GetRow lookups, so a lookup can still find a value that the
		/// filtered grid rows leave out.
		/// </summary>
		private System.Data.DataTable _unfilteredDataTable = null;

		private string _sourceTableName = "";
		private System.Collections.Specialized.StringCollection _columnHeadings = null;
		private StringCollection _hiddenColumns = null;
		private MetaDataLoader _metaDataLoader = null;
		private FormattingService _formatter = null;
		private string _Command = "";
		private string _returnTableName = "";
		private string _defaultValueMember = "";
		private string _defaultDisplayMember = "";
		private Hashtable _inputParams = new Hashtable();

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		public ListDataProvider(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			_columnHeadings = new StringCollection();
			_hiddenColumns = new System.Collections.Specialized.StringCollection();
			InitializeComponent();

		}

		public ListDataProvider()
		{
			_columnHeadings = new StringCollection();
			_hiddenColumns = new StringCollection();
			InitializeComponent();
		}
		/// <summary>
		/// The data source used to populate the grid.
		/// </summary>
		[Browsable(false)]
		public virtual System.Data.DataTable GridDataSource
		{
			get
			{
				if (_table == null)
				{
					GetData();
				}

				return _table;
			}
		}

		/// <summary>
		/// Names of each column in the grid unless SourceTableName is
		/// specifed.  Provide either the columns headings (as per this
		/// method) or the source table name but not both.
		/// </summary>
		[
			Description("Column headings to match up to the columns" +
			" of the data source.  Alternatively, specify a source table name" +
			" to retrieve the column headings from metadata."),
		Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design",
			"System.Drawing.Design.UITypeEditor, System.Drawing"),
		Category("Grid Data"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
		]
		public virtual System.Collections.Specialized.StringCollection ColumnHeadings
		{
			get
			{
				return _columnHeadings;
			}
		}

		[
			Description("Specify any columns in the data source that should be" +
			" suppressed from the drop grid"),
		Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design",
			"System.Drawing.Design.UITypeEditor, System.Drawing"),
		Category("Grid Data"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public virtual System.Collections.Specialized.StringCollection HiddenColumns
		{
			get
			{
				return _hiddenColumns;
			}
		}

		/// <summary>
		/// Returns the table name being used to retrieve the grid's data.
		/// </summary>
		[Browsable(false)]
		public virtual string MetaDataTableName
		{
			get
			{
				return _sourceTableName;
			}
		}
		/// <summary>
		/// No validation is performed by this data provider.
		/// </summary>		
		public virtual void Validate(object sender, CancelEventArgs e)
		{
			//do nothing, but do not remove because it's part of the interface.
		}

		/// <summary>
		/// Returns the default value member of the data provider. This may not equal the ValueMember of the combo box.
		/// </summary>
		[Browsable(false)]
		public virtual string DefaultValueMember
		{
			get
			{
				return _defaultValueMember;
			}
		}

		/// <summary>
		/// Returns the default display member of the data provider. This may not equal the ValueMember of the combo box.
		/// </summary>
		[Browsable(false)]
		public virtual string DefaultDisplayMember
		{
			get
			{
				return _defaultDisplayMember;
			}
		}

		/// <summary>
		/// Event to let the combo box know that the data source has changed
		///	due to the tree being closed.
		/// </summary>
		private EventHandler DataSourceRequeriedHandler;
		/// <summary>
		/// Custom accessors combine the handler with a compare-and-swap loop, so concurrent add or
		/// remove calls never lose a subscriber. The loop retries whenever another thread changed
		/// the field in between.
		/// </summary>
		public virtual event EventHandler DataSourceRequeried
		{
			add
			{
				EventHandler handler = DataSourceRequeriedHandler;
				EventHandler knownHandler;
				do
				{
					knownHandler = handler;
					EventHandler newHandler = 
						(EventHandler)Delegate.Combine(knownHandler, value);
					handler = System.Threading.Interlocked.CompareExchange(
						ref DataSourceRequeriedHandler, newHandler, knownHandler);
				} while (handler != knownHandler);
			}
			remove
			{
				EventHandler handler = DataSourceRequeriedHandler;
				EventHandler knownHandler;
				do	
				{
					knownHandler = handler;
					EventHandler newHandler = 
						(EventHandler)Delegate.Remove(knownHandler, value);
					handler = System.Threading.Interlocked.CompareExchange(
						ref DataSourceRequeriedHandler, newHandler, knownHandler);
				} while (handler != knownHandler);
			}
		}

		/// <summary>
		/// Indicates what the default column width should be for each
		/// column in the drop grid.
		/// </summary>
		public virtual int GetDefaultColumnWidth(string strColumn)
		{
			// Zero is returned when the column has no metadata in any of the source tables.
			int defaultWidth = 0;
			Sage.Data.MetaData.IDataField df = DataField(strColumn);
			if (df != null)
			{
				defaultWidth = df.DefaultWidth;
			}
			return defaultWidth;

		}

		/// <summary>
		/// Indicates what the maximum column width should be for each column
		/// in the drop grid
		/// </summary>
		public virtual int GetMaxColumnWidth(string strColumn)
		{
			int maxWidth = 0;
			Sage.Data.MetaData.IDataField df = DataField(strColumn);
			if (df != null)
			{
				// Takes the larger of the display size and the stored length. For example, a
				// ColumnSize of 10 and a FieldLength of 15 gives 15.
				maxWidth = System.Math.Max(df.ColumnSize, df.FieldLength);
			}
			return maxWidth;
		}

		/// <summary>
		/// Formats the text according to the metadata of the default
		/// value member in the source table.
		/// </summary>		
		public virtual string Format(string text)
		{
			string formattedText = text;
			// Formatting needs both a value member and a metadata table. Without them the text is
			// returned unchanged.
			if (DefaultValueMember != null && DefaultValueMember.Length > 0 &&
				SourceTableName != null && SourceTableName.Length > 0)
			{
				// Unformats first so that text which is already formatted is normalised before the
				// formatting is applied again.
				formattedText = Formatter.FormatText(SourceTableName,
					DefaultValueMember, Formatter.UnformatText(SourceTableName,
					DefaultValueMember, text));
			}

			return formattedText;
		}

		/// <summary>
		/// Locates the row that matches the text value.
		/// </summary>
		protected DataRow FindExactMatch(string text, string member, DataTable table)
		{
			DataRow match = null;

			// An empty or null member, table or text always yields null without scanning any rows.
			if (member != null && member.Length > 0 && table != null &&
				text != null && text.Length > 0)
			{
				string workText = text.Trim();

				foreach (DataRow row in table.Rows)
				{
					// Comparison trims both sides and ignores case, and the first matching row
					// wins. A DBNull cell compares as an empty string.
					if (String.Compare(row[member].ToString().Trim(), workText, true) == 0)
					{
						match = row;
						break;
					}
				}

				if (match == null)
				{
					Trace.WriteLine(string.Format("ListDataProvider did not find any match for '{0}' in FindExactMatch", text));
					// Reading GridDataSource here may itself trigger a data fetch when the grid
					// has not been loaded yet.
					Trace.WriteLine(string.Format("\tGridDataSource row count={0}", GridDataSource.Rows.Count));
				}
			}

			return match;
		}

		/// <summary>
		/// Locates a row in the grid data source that matches on the display member
		/// </summary>
		public bool FindExactDisplayMember(string text)
		{
			return (FindExactMatch(text, DefaultDisplayMember, GridDataSource) != null);
		}

		/// <summary>
		/// Locates a row in the grid data source that matches on the value member
		/// </summary>
		public bool FindExactValueMember(string text)
		{
			return (FindExactMatch(text, DefaultValueMember, GridDataSource) != null);
		}
		/// <summary>
		/// Searches for exact match in the data provider. Any matching beginning text is ignored.
		/// </summary>
		public virtual bool FindExact(string text, out string value)
		{
			value = null;
			// Display text is tried first. If that fails, the text is accepted as a value when it
			// matches the value column.
			if (!string.IsNullOrEmpty(DefaultDisplayMember ))
			{
				DataRow match = FindExactMatch(text, DefaultDisplayMember, GridDataSource);
				if (match != null)
				{
					// Returns the value member of the row, not the typed text, so the caller
					// stores the key.
					value = match[DefaultValueMember].ToString();
					return true;
				}
			}

			if (FindExactValueMember(text))
			{
				value = text;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the row that matches the value
		/// </summary>
		public virtual System.Data.DataRow GetRow(object value)
		{
			// Null, DBNull and empty values never match. Any other value is compared as its text.
			if (value == null || value.GetType() == typeof(DBNull) ||
				value.ToString() == string.Empty)
			{
				return null;
			}

			// Searches the unfiltered rows, so a stored value still resolves when the current
			// filter excludes it.
			return FindExactMatch(value.ToString(), DefaultValueMember, UnfilteredGridDataSource);
		}

		/// <summary>
		/// return the row that matches the DefaultDisplayMember
		/// </summary>
		public virtual System.Data.DataRow GetRowByDisplayMember(string strVal)
		{
			if (strVal == null || strVal == string.Empty)
			{
				return null;
			}

			return FindExactMatch(strVal, DefaultDisplayMember, UnfilteredGridDataSource);
		}

		/// <summary>
		/// Gets any custom ordering required for the sort of the various
		/// drop grid columns.  Return null if no special sorting is required.
		/// </summary>
		public virtual IComparer GetComparer(string strColumnName)
		{
			IComparer comparer = null;
			Sage.Data.MetaData.IDataField df = DataField(strColumnName);
			// Only formatted fields that have a correspondence code get a sectioned sort. All
			// other columns use the default ordering.
			if (df != null && df.Formatted && df.CorrespondenceCode != 0)
			{
				comparer = new Sage.Business.AOF.SectionedComparer(Formatter.GetSectionLength(df.CorrespondenceCode, df.SectionNumber));
			}
			return comparer;
		}

		[
		Category("Grid Data"),
		Description("command to issue to the entity service to" +
			" retrieve data")
		]
		public string Command
		{
			get
			{
				return _Command;
			}
			set
			{
				_Command = value;
			}
		}

		[
		Category("Grid Data"),
		Description("The name of the DataTable returned by the entity service")
		]
		public string ReturnTableName
		{
			get
			{
				return _returnTableName;
			}
			set
			{
				_returnTableName = value;
			}
		}

		[
		Category("Grid Data"),
		Description("The name of the source database table used for" +
			" column description lookups.  Use this or the ColumnHeadings" +
			" property, but not both.")
		]
		public string SourceTableName
		{
			get
			{
				return _sourceTableName;
			}
			set
			{
				_sourceTableName = value;
			}
		}

		/// <summary>
		/// Returns the default value member of the data provider. This may not equal the ValueMember of the combo box.
		/// </summary>
		[Category("Grid Data")]
		[Description("The default ValueMember for this data provider")]
		public string ValueMember
		{
			get
			{
				return _defaultValueMember;
			}
			set
			{
				_defaultValueMember = value;
			}
		}

		/// <summary>
		/// Returns the default display member of the data provider. This may not equal the ValueMember of the combo box.
		/// </summary>
		[Category("Grid Data")]
		[Description("The default DisplayMember for this data provider")]
		public string DisplayMember
		{
			get
			{
				return _defaultDisplayMember;
			}
			set
			{
				_defaultDisplayMember = value;
			}
		}

		public Hashtable InputParams
		{
			get
			{
				return _inputParams;
			}
		}
		/// <summary>
		/// The command form picks the service. "x:y" (exactly one colon) goes to ExecuteAndReturn
		/// and reads back ReturnTableName. "Entity,Token" (exactly one comma) goes to GetEntity and
		/// takes the first table. Any other form returns null.
		/// </summary>
		protected DataTable GetUnfilteredData()
		{
			// A command containing both a colon and a comma takes the colon branch.
			if (UnfilteredDataCommand.Split(new char[] { ':' }).Length == 2)
			{
				// This path uses the accounting connection directly and does not need the process
				// session.
				EntityService entityService = new EntityService(Sage.Data.CRE.CurrentConnectionInfo.GetAccountingInfo());
				Hashtable dataHash = entityService.ExecuteAndReturn(
					UnfilteredDataCommand, UnfilteredDataInputParams, new string[] { ReturnTableName });
				return (DataTable)dataHash[ReturnTableName];
			}
			else if (UnfilteredDataCommand.Split(new char[] { ',' }).Length == 2)
			{

				IEntityService entitySvc = EntityServiceFactory.Create(GetSession());
				// Token strings look like (AccountingEntity,CreateNewSegmentViewTokens)
				// so split into tokenEntity and tokenName
				string tokenEntity = UnfilteredDataCommand.Split(new char[] { ',' })[0];
				string tokenName = UnfilteredDataCommand.Split(new char[] { ',' })[1];
				DataSet ds = entitySvc.GetEntity(tokenEntity, tokenName, UnfilteredDataInputParams);
				return ds.Tables[0];
			}

			return null;
		}

		/// <summary>
		/// Uses the same command rules as GetUnfilteredData. When neither form matches, _table is
		/// left unchanged.
		/// </summary>
		private void GetData()
		{
			if (Command.Split(new char[] { ':' }).Length == 2)
			{
				EntityService entityService =
					new EntityService(Sage.Data.CRE.CurrentConnectionInfo.GetAccountingInfo());
				Hashtable dataHash = entityService.ExecuteAndReturn(
					Command, InputParams, new string[] { ReturnTableName });
				_table = (DataTable)dataHash[ReturnTableName];
			}
			else if (Command.Split(new char[] { ',' }).Length == 2)
			{
				IEntityService entitySvc = EntityServiceFactory.Create(GetSession());
				// Token strings look like (AccountingEntity,CreateNewSegmentViewTokens)
				// so split into tokenEntity and tokenName
				string tokenEntity = Command.Split(new char[] { ',' })[0];
				string tokenName = Command.Split(new char[] { ',' })[1];
				DataSet ds = entitySvc.GetEntity(tokenEntity, tokenName, InputParams);
				_table = ds.Tables[0];
			}
		}

		/// <summary>
		/// Returns null when no session was stored in the process-scope working set.
		/// </summary>
		private static Sage.AOF.ISession GetSession()
		{
			Sage.AOF.WorkingSet ws = new Sage.AOF.WorkingSet();
			if (ws.Contains(Sage.AOF.Constants.Session, Sage.AOF.WorkingSetScope.WSScopeProcess))
				return ws.GetValue(Sage.AOF.Constants.Session, Sage.AOF.WorkingSetScope.WSScopeProcess) as Sage.AOF.ISession;
			return null;
		}

		/// <summary>
		/// SourceTableName may list several comma-separated tables. The first table that defines
		/// the field wins.
		/// </summary>
		protected IDataField DataField(string fieldname)
		{
			IDataField df = null;
			string[] allTableNames = SourceTableName.Split(new char[] { ',' });
			if (_metaDataLoader == null)
				_metaDataLoader = new MetaDataLoader();
			// Search each comma-separated table name in turn for the field
			foreach (string tableName in allTableNames)
			{
				IMetaDataTable mdt = _metaDataLoader.GetMetaData(tableName, MetaDataLoader.ConnectionType.Accounting);
				// A table without metadata is skipped, so later tables in the list are still searched.
				if (mdt == null)
					continue;

				df = mdt[fieldname];
				if (df != null)
					break;
			}
			return df;
		}

		protected FormattingService Formatter
		{
			get
			{
				if (_formatter == null)
					_formatter = new FormattingService();
				return _formatter;
			}
		}

		protected virtual DataTable UnfilteredGridDataSource
		{
			get
			{
				if (_unfilteredDataTable == null)
				{
					_unfilteredDataTable = GetUnfilteredData();
				}

				return _unfilteredDataTable;
			}
		}

		/// <summary>
		/// Requeries for new source data as might be required when the
		/// tree is closed and changes have been made to the underlying
		/// GridDataSource 
		/// </summary>
		public virtual void Requery()
		{
			// The unfiltered cache is dropped too, so GetRow sees the new rows.
			_unfilteredDataTable = null;
			GetData();

			if (DataSourceRequeriedHandler != null)
			{
				// Subscribers are notified after _table has been replaced, so they see the new
				// rows.
				DataSourceRequeriedHandler(this, EventArgs.Empty);
			}
		}

		#region Protected Methods
		/// <summary>
		/// Overwrites an existing key instead of letting Hashtable.Add throw on a duplicate.
		/// </summary>
		protected void SetInputParam(string paramName, object value)
		{
			if (InputParams.Contains(paramName))
			{
				InputParams[paramName] = value;
			}
			else
			{
				InputParams.Add(paramName, value);
			}
		}

		/// <summary>
		/// Subclasses may override this to fetch lookup rows with a wider command than the grid
		/// uses.
		/// </summary>
		protected virtual string UnfilteredDataCommand
		{
			get
			{
				return Command;
			}
			set
			{
			}
		 }
		protected virtual Hashtable UnfilteredDataInputParams
		{
			get
			{
				return InputParams;
			}
		}

		#endregion // Protected Methods


		#region Component Designer generated code

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					if (components != null)
					{
						components.Dispose();
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion


	}
}
