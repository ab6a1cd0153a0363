/*
 * Tests how SharedDataHelpers fetches tables through the working set's service proxy, caches them
 * in that working set, and writes changes back. A table asked for with a data set name is kept
 * inside that data set, which is cached under its own name. With no data set name, the table
 * itself is cached under the table name.
 */
using System.Data;
using Sage.AOF;
using Sage.Data.CRE;
using Xunit;

namespace Sage.Windows.Forms.CRE.Shared.Tests
{
    public class SharedDataHelpersTests
    {
        /// <summary>
        /// Stores a ServiceProxy under the key "ServiceProxy" and nothing else, so no table or data
        /// set is cached yet.
        /// </summary>
        private static WorkingSet NewWorkingSet()
        {
            WorkingSet ws = new WorkingSet();
            ws.SetValue("ServiceProxy", new ServiceProxy(CurrentConnectionInfo.GetAccountingInfo()));
            return ws;
        }

        [Fact]
        public void TablesAreFetchedOnceAndThenServedFromTheWorkingSet()
        {
            WorkingSet ws = NewWorkingSet();

            DataTable inSet = SharedDataHelpers.RetrieveDataTable(ws, "Setup", "Accounting:Departments", "Departments");
            DataTable alone = SharedDataHelpers.RetrieveDataTable(ws, null, "Accounting:Formats", "Formats");

            Assert.Equal("D10", inSet.Rows[0]["DepartmentCode"]);
            // Getting the same instances on the repeat call and from RetrieveDataSet shows the
            // later lookups come from the cache rather than a new fetch.
            Assert.Same(inSet.DataSet, SharedDataHelpers.RetrieveDataSet(ws, "Setup"));
            Assert.Same(inSet, SharedDataHelpers.RetrieveDataTable(ws, "Setup", "Accounting:Departments", "Departments"));
            Assert.Equal("##-###", alone.Rows[0]["Mask"]);
            Assert.Same(alone, SharedDataHelpers.RetrieveDataTable(ws, null, "Accounting:Formats", "Formats"));
            // With no data set name, the working set holds the table itself, under its table name.
            Assert.Same(alone, ws.GetValue("Formats"));
        }

        [Fact]
        public void ACachedDataSetWithoutTheTableGetsItAdded()
        {
            WorkingSet ws = NewWorkingSet();
            DataSet setup = new DataSet("Setup");
            ws.SetValue("Setup", setup);

            DataTable roles = SharedDataHelpers.RetrieveDataTable(ws, "Setup", "Accounting:Roles", "Roles");

            Assert.Same(setup, roles.DataSet);
            Assert.Equal(2, roles.Rows.Count);

            // A key that exists but holds null still counts as nothing cached, so the table is
            // fetched.
            ws.SetValue("Security", null);
            Assert.Equal(2, SharedDataHelpers.RetrieveDataTable(ws, "Security", "Accounting:Users", "Users").Rows.Count);
        }

        [Fact]
        public void MissingInputsGiveNull()
        {
            WorkingSet ws = NewWorkingSet();

            Assert.Null(SharedDataHelpers.RetrieveDataTable(null, "Setup", "Accounting:Roles", "Roles"));
            Assert.Null(SharedDataHelpers.RetrieveDataTable(ws, "Setup", "Accounting:Roles", ""));
            // RetrieveDataSet only reads the cache, and nothing has loaded "Setup" in this fresh
            // set, so it gives null.
            Assert.Null(SharedDataHelpers.RetrieveDataSet(ws, "Setup"));
            Assert.Null(SharedDataHelpers.RetrieveDataSet(null, "Setup"));
        }

        [Fact]
        public void ChangedAndAddedRowsAreSaved()
        {
            WorkingSet ws = NewWorkingSet();
            DataTable accounts = SharedDataHelpers.RetrieveDataTable(ws, "Ledger", "Accounting:Accounts", "Accounts");
            // Find throws without a primary key, so the fetched table must carry one; the values
            // passed to Add go in column order.
            accounts.Rows.Find("A4")["Description"] = "Retained Earnings (prior years)";
            accounts.Rows.Add("A7", "03200", "Current Year Earnings", "Equity");

            SharedDataHelpers.PersistDataTable(ws, "Ledger", "Accounting:Accounts", "Accounts");

            // A new working set has an empty cache, so this reread must reach the stored data,
            // which proves the save happened.
            DataTable saved = SharedDataHelpers.RetrieveDataTable(NewWorkingSet(), "Ledger", "Accounting:Accounts", "Accounts");
            Assert.Equal("Retained Earnings (prior years)", saved.Rows.Find("A4")["Description"]);
            Assert.Equal("03200", saved.Rows.Find("A7")["AccountNumber"]);
        }
    }
}
