using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;

using Interop.tsObjectFactory;
using Interop.tsAuthInterfaces;
using Interop.tsComUtils;
using System.Windows.Forms;
using System.ComponentModel;

using Sage.Business.Security;
using Sage.Windows.Forms.CRE.Controls;
using Sage.Data.CRE;

namespace Sage.Windows.Forms.CRE.Shared
{
	// Combo Data Provider that provides access to both Users/Operators
	// and Groups via ISecurityManager object. Provides option to list
	// only Users OR only Groups in addition to the default branch of
	// listing both Users and Groups.
	public class SecurityIDsComboDataProvider : IListDataProvider
	{
		#region Private Member Variables

		/// <summary>
		/// Developer ID that the COM object factory needs before it will create the security
		/// manager.
		/// </summary>
		private const string SOLVINOR_DEV_ID = "807568A0-5E88-4bfe-B856-C0240513767A";
		private const string SECURITY_MGR_PROG_ID = "tsGoldSecurityManager.SecurityManager";
		private const string TYPE_GROUP = "Role";
		private const string TYPE_OPERATOR = "User";
		private const string COLUMN_ID = "ID";
		private const string COLUMN_NAME = "Name";
		private const string COLUMN_NAME_USERONLY = "User Name";
		private const string COLUMN_NAME_ROLEONLY = "Role Name";
		private const string COLUMN_TYPE = "Type";
		private const string COLUMN_DESCRIPTION = "Description";
		
		/// <summary>
		/// Built once on first access and rebuilt only by Requery.
		/// </summary>
		private DataTable _securityIDList = null;
		private ISecurityManager _securityManager = null;
		/// <summary>
		/// At least one of these two flags should be true. With both false, the table has its
		/// columns but no rows.
		/// </summary>
		private bool _bListUsers;
		private bool _bListRoles;


		#endregion //Private Member Variables
		//*******************************************
		//*******************************************
		//*******************************************
		#region Constructors and Destructor

		// Default to listing both Groups and Operators
		public SecurityIDsComboDataProvider()
		{
			_bListUsers = true;
			_bListRoles = true;
		}

		// List only the requested kinds of security IDs
		public SecurityIDsComboDataProvider(bool ListUsers, bool ListRoles)
		{
			_bListUsers = ListUsers;
			_bListRoles = ListRoles;
		}
		#endregion //Constructors and Destructor

		//*******************************************
		//*******************************************
		//*******************************************
		#region Public Member Properties


		// Validate() handler required to conform to IListDataProvider
		public void Validate(object sender, CancelEventArgs e)
		{
			return;
		}

		// DataSourceRequeried event handler
		// Required to conform to IListDataProvider
		public event System.EventHandler DataSourceRequeried;
		
		// GridDataSource - table of security IDs shown in the grid
		public DataTable GridDataSource
		{
			get
			{
				if (_securityIDList == null)
					BuildSecurityIDList();

				return _securityIDList;
			}
		}

		// MetaDataTableName
		// Provides name of table or tables to load field names and attributes
		// SecurityIDsCombo is custom field. No MetaData definition for Security IDs
		public string MetaDataTableName
		{
			get
			{
				return "";
			}
		}

		// Value member is the "ID" column
		public string DefaultValueMember
		{
			get
			{
				return COLUMN_ID;
			}
		}

		/// If all tables to return both User Name and Role Name, return 'Name', which by default is
		/// first column to display in combo box (same default as before).
		/// If only run certain branches, return more appropriate column name.
		/// Note: this member not evaluated unless programmer creates multi-column combo box
		/// and places this column first, in which case we want that column to list the most
		/// specific text info relevant to the branch of the table.
		public string DefaultDisplayMember
		{
			// The name column is titled after what is listed. For example, roles only gives "Role
			// Name".
			get
			{
				if ( _bListRoles && !_bListUsers )
					return COLUMN_NAME_ROLEONLY;
				else if ( !_bListRoles && _bListUsers )
					return COLUMN_NAME_USERONLY;
				
				return COLUMN_NAME;
			}
		}
		
		// GetRow() required by IListDataProvider
		// SecurityIDsComboDataProvider is non-essential custom combo box and
		// does not require this behavior
		public virtual DataRow GetRow(object value)
		{
			return null;
		}
		#endregion // Public Member Properties


		#region IListDataProvider Implementation

		// IListDataProvider Implementation
		public System.Collections.Specialized.StringCollection ColumnHeadings
		{
			get
			{
				// Security IDs table is custom table created on-the-fly,
				// no need to retrieve MetaData modification to column headings.
				return null;
			}
		}

		public System.Collections.Specialized.StringCollection HiddenColumns
		{
			get
			{
				StringCollection hiddenColList = new StringCollection();
				
				hiddenColList.Add(COLUMN_ID);
				
				// The Type column is only shown when both users and roles are listed.
				if ( ! ( _bListUsers && _bListRoles ) )
					hiddenColList.Add(COLUMN_TYPE);

				return hiddenColList;
			}
		}

		public int GetDefaultColumnWidth(string strColumn)
		{
			return 0;
		}

		// GetMaxColumnWidth()
		public int GetMaxColumnWidth(string strColumn)
		{
			return 0;
		}

		// IListDataProvider.FindExact()
		public bool FindExact(string text, out string value)
		{
			value = null;
			return false;
		}

		// Format()
		// Required by IListDataProvider but not required on this all-text combo box.
		public string Format(string text)
		{
			return text;
		}

		// IListDataProvider.Requery()
		public void Requery()
		{
			// Clears the cache first, because BuildSecurityIDList only builds when the table is
			// null.
			_securityIDList = null;
			BuildSecurityIDList();
			
			if (DataSourceRequeried != null)
			{
				DataSourceRequeried(this, EventArgs.Empty);
			}
		}

		// GetComparer()
		// We use plain-old plain-text combo box with generic-account names.
		// Required by IListDataProvider but no need to implement.
		public System.Collections.IComparer GetComparer(string strColumnName)
		{
			return null;
		}



		#endregion //IListDataProvider Implementation

		//*******************************************
		//*******************************************
		//*******************************************
		#region Private Member Functions


		// BuildSecurityIDList()
		private void BuildSecurityIDList()
		{
			// Nominal check to ensure only called once.
			if (_securityIDList == null)
			{
				// Enumerate the requested users and roles
				_securityIDList = new DataTable("SecurityIDs");
				_securityIDList.Columns.Add(COLUMN_ID);
				_securityIDList.Columns.Add(COLUMN_TYPE);
				// The third column takes its title from DefaultDisplayMember, so its name follows
				// the list flags.
				_securityIDList.Columns.Add(DefaultDisplayMember);
				_securityIDList.Columns.Add(COLUMN_DESCRIPTION);

				// Add Roles first so they're closer to top of list.
				if ( _bListRoles )
					AddGroups(_securityIDList);

				if ( _bListUsers )
					AddOperators(_securityIDList);
			}
		}

		// GuidFromName()
		// The security manager *could* provide us with the GUID, but it doesn't,
		// so we get it ourselves.
		private string GuidFromName(string sSecurityName)
		{
			SecuritySetup securitySetup = new SecuritySetup();

			return securitySetup.GetGUIDFromName(sSecurityName);
		}


		// AddGroups()
		private void AddGroups(DataTable securityIDList)
		{
			IPairCollection pairCollGroups = (IPairCollection)SecurityManager.GetGroups();

			if (pairCollGroups != null)
			{
				// Each row holds the ID looked up by name, the type, the name, and the pair Value
				// as the description.
				foreach (IPair secObject in pairCollGroups)
					securityIDList.Rows.Add(new object[] { GuidFromName(secObject.Name),
																 TYPE_GROUP, secObject.Name, secObject.Value})	;	                 
			}
		}
		
		// AddOperators()
		private void AddOperators(DataTable securityIDList)
		{
			IPairCollection pairCollUsers = (IPairCollection)SecurityManager.GetUsers();

			if (pairCollUsers != null)
			{
				foreach (IPair secObject in pairCollUsers)
					securityIDList.Rows.Add(new object[] { GuidFromName(secObject.Name),
																 TYPE_OPERATOR, secObject.Name, secObject.Value })	;
			}
		}

		#endregion //Private Member Functions
		//*******************************************
		//*******************************************
		//*******************************************
		#region Private Member Properties

		// SecurityManager
		// Helper function that extends to operators and groups property access.
		private ISecurityManager SecurityManager
		{
			get
			{
				// Created once through the COM factory and reused for all later group and user
				// queries.
				if (_securityManager == null)
				{
					FactoryClass factory = new FactoryClass();
					factory.DeveloperID = SOLVINOR_DEV_ID;

					_securityManager = (ISecurityManager)factory.CreateObject(SECURITY_MGR_PROG_ID);
				}
				return _securityManager;
			} 
		}
		#endregion //Private Member Properties
	}
}
