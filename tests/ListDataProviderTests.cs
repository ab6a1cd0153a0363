/*
 * Checks the drop-down data provider against the accounting data's tables: filtering, both command
 * shapes, column widths, masked formatting, exact and row lookups, sectioned sorting and requery.
 * AssetAccounts sets a provider up as a form does. The requery test saves a department into the
 * process-wide data, and later reads of Departments in the same run will see it.
 */
using System.Collections;
using System.Data;
using System.Linq;
using Sage.Business.AOF;
using Sage.Data.CRE;
using Xunit;

namespace Sage.Windows.Forms.CRE.Shared.Tests
{
    public class ListDataProviderTests
    {
        /// <summary>A drop-down of asset accounts, as a form sets one up.</summary>
        private static ListDataProvider AssetAccounts(ListDataProvider provider)
        {
            provider.Command = "Accounting:Accounts";
            provider.ReturnTableName = "Accounts";
            provider.SourceTableName = "Accounts";
            provider.ValueMember = "AccountNumber";
            provider.DisplayMember = "Description";
            provider.InputParams["AccountType"] = "Asset";
            return provider;
        }

        /// <summary>Looks stored values up among all accounts, as the comments of UnfilteredDataInputParams intend.</summary>
        private class AllAccountsProvider : ListDataProvider
        {
            /// <summary>
            /// An empty set of inputs compares no column, so every account stays in, A3 (02100,
            /// Accounts Payable) included.
            /// </summary>
            protected override Hashtable UnfilteredDataInputParams
            {
                get { return new Hashtable(); }
            }
        }

        private static string[] Column(DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(row => (string)row[column]).ToArray();
        }

        [Fact]
        public void RowsOfAnEntityTableCommandAreFilteredByTheInputParameters()
        {
            Assert.Equal(new[] { "A1", "A2" }, Column(AssetAccounts(new ListDataProvider()).GridDataSource, "AccountID"));
        }

        [Fact]
        public void RowsOfAnEntityTokenCommandComeFromTheEntityService()
        {
            ListDataProvider provider = new ListDataProvider();
            // This uses a comma instead of a colon. GetEntity joins entity and token with ':', so
            // this still names Departments, and Region North keeps D10 and D30.
            provider.Command = "Accounting,Departments";
            provider.InputParams["Region"] = "North";

            Assert.Equal(new[] { "D10", "D30" }, Column(provider.GridDataSource, "DepartmentCode"));
        }

        [Fact]
        public void ACommandInNeitherFormGivesNoRows()
        {
            ListDataProvider provider = new ListDataProvider();
            provider.Command = "Accounts";

            Assert.Null(provider.GridDataSource);
        }

        [Fact]
        public void ColumnWidthsComeFromTheFirstSourceTableHoldingTheField()
        {
            ListDataProvider provider = new ListDataProvider();
            provider.SourceTableName = "Accounts,Departments";

            // Accounts has no Region field, so its width comes from Departments; a field found in
            // neither table gives 0 for both widths.
            Assert.Equal(70, provider.GetDefaultColumnWidth("Region"));
            Assert.Equal(15, provider.GetMaxColumnWidth("AccountNumber"));
            Assert.Equal(12, provider.GetMaxColumnWidth("AccountType"));
            Assert.Equal(0, provider.GetDefaultColumnWidth("Unknown"));
            Assert.Equal(0, provider.GetMaxColumnWidth("Unknown"));
        }

        [Fact]
        public void FormatAppliesTheValueMembersFormat()
        {
            ListDataProvider provider = AssetAccounts(new ListDataProvider());

            Assert.Equal("01-100", provider.Format("01100"));
            // Pouring "01-100" through ##-### as it stands would give 01--100, so this pins that
            // an already formatted value comes back unchanged.
            Assert.Equal("01-100", provider.Format("01-100"));
            provider.ValueMember = "";
            Assert.Equal("01100", provider.Format("01100"));
        }

        [Fact]
        public void FindExactTakesDisplayTextOrValue()
        {
            ListDataProvider provider = AssetAccounts(new ListDataProvider());
            string value;

            // Surrounding spaces and case are ignored against the display text, and the out value
            // is the account number.
            Assert.True(provider.FindExact("  cash ", out value));
            Assert.Equal("01100", value);
            Assert.True(provider.FindExact("01200", out value));
            Assert.Equal("01200", value);
            // Accounts Payable exists but is not an Asset account, so it is not found and the out
            // value is null.
            Assert.False(provider.FindExact("Accounts Payable", out value));
            Assert.Null(value);
            Assert.False(provider.FindExact("", out value));
            Assert.True(provider.FindExactDisplayMember("ACCOUNTS RECEIVABLE"));
            Assert.False(provider.FindExactValueMember("Cash"));
        }

        [Fact]
        public void GetRowFindsStoredValuesThatTheGridFilterLeavesOut()
        {
            ListDataProvider provider = AssetAccounts(new AllAccountsProvider());

            // 02100 lies outside the Asset filter; the empty unfiltered inputs let it be found
            // both by value and by display text.
            Assert.Equal("A3", provider.GetRow("02100")["AccountID"]);
            Assert.Equal("A3", provider.GetRowByDisplayMember("accounts payable")["AccountID"]);
            Assert.Null(provider.GetRow(null));
            Assert.Null(provider.GetRow(""));
            Assert.Null(provider.GetRowByDisplayMember(null));

            ListDataProvider formats = new ListDataProvider();
            formats.Command = "Accounting:Formats";
            formats.ReturnTableName = "Formats";
            formats.ValueMember = "CorrespondenceCode";
            // Here the value is an int, matched against the int CorrespondenceCode column; format
            // 1 has the mask ##-###.
            Assert.Equal("##-###", formats.GetRow(1)["Mask"]);
        }

        [Fact]
        public void FormattedColumnsSortSectionBySection()
        {
            ListDataProvider provider = AssetAccounts(new ListDataProvider());

            // The sections 2|100 and 10|100 are right-aligned before comparing, e.g. to length 2
            // as " 2" and "10", and a space sorts before '1'. A plain string compare would put
            // 10-100 first.
            Assert.True(provider.GetComparer("AccountNumber").Compare("2-100", "10-100") < 0);
            Assert.Null(provider.GetComparer("Description"));
        }

        [Fact]
        public void RequeryFetchesSavedRowsAndTellsTheDropDown()
        {
            ListDataProvider provider = new ListDataProvider();
            provider.Command = "Accounting:Departments";
            provider.ReturnTableName = "Departments";
            provider.InputParams["Region"] = "East";
            provider.ValueMember = "DepartmentCode";
            int requeried = 0;
            provider.DataSourceRequeried += delegate { requeried++; };
            Assert.Empty(provider.GridDataSource.Rows);
            Assert.Null(provider.GetRow("D40"));

            // Clone copies only the schema, so Rows.Add fills DepartmentCode, Name and Region in
            // column order.
            DataTable saved = provider.GridDataSource.Clone();
            saved.Rows.Add("D40", "Logistics", "East");
            // The save replaces the process's copy of the data, so D40 stays there for the rest of
            // the run.
            new EntityService(CurrentConnectionInfo.GetAccountingInfo()).Execute("Accounting:Departments", new Hashtable { { "Departments", saved } });
            provider.Requery();

            Assert.Equal(new[] { "D40" }, Column(provider.GridDataSource, "DepartmentCode"));
            // Reading the grid before the save raised no event; only Requery did, and once.
            Assert.Equal(1, requeried);
            Assert.Equal("Logistics", provider.GetRow("D40")["Name"]);
        }
    }
}
