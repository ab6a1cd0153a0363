/*
 * Checks the proxy between forms and the entity service. Results pass straight through, and a
 * rejected command is rethrown with the same message and logged to the trace. A save that breaks a
 * constraint is shown to the user and swallowed, leaving the data unchanged.
 */
using System;
using System.Collections;
using System.Data;
using Sage.Data.CRE;
using Xunit;

namespace Sage.Windows.Forms.CRE.Shared.Tests
{
    public class ServiceProxyTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own proxy; "Accounts"
        /// is the caption the duplicate test expects.
        /// </summary>
        private readonly ServiceProxy _proxy = new ServiceProxy(CurrentConnectionInfo.GetAccountingInfo(), "Accounts");

        private DataSet Accounts()
        {
            // AccountsSet is not the table's name, so the entity service wraps the table in a
            // DataSet of that name.
            return (DataSet)_proxy.ExecuteAndReturn("Accounting:Accounts", new[] { "AccountsSet" })["AccountsSet"];
        }

        [Fact]
        public void ResultsComeBackFromTheEntityService()
        {
            // Departments matches the table's name, so the table comes back bare; Region South
            // keeps only D20.
            Hashtable results = _proxy.ExecuteAndReturn("Accounting:Departments", new Hashtable { { "Region", "South" } }, new[] { "Departments" });

            DataTable departments = (DataTable)results["Departments"];
            Assert.Equal("D20", departments.Rows[0]["DepartmentCode"]);
            Assert.Equal(1, departments.Rows.Count);
            Assert.False(_proxy.HandledException);
        }

        [Fact]
        public void ARejectedCommandIsRethrownWithItsMessageAndLogged()
        {
            Exception thrown = null;
            Shown shown = Shown.While(() => thrown = Record.Exception(() => _proxy.Execute("Accounting:Ledger")));

            Assert.IsType<ArgumentException>(thrown.InnerException);
            Assert.Equal(thrown.InnerException.Message, thrown.Message);
            Assert.Contains(" Error: 0 : System.ArgumentException: The entity service has no command", shown.Trace);
            Assert.Empty(shown.Texts);
        }

        [Fact]
        public void ADuplicateSavedByAnotherWorkingSetIsShownAndSwallowed()
        {
            DataSet first = Accounts();
            DataSet second = Accounts();
            first.Tables["Accounts"].Rows.Add("A5", "05100", "Sales", "Income");
            second.Tables["Accounts"].Rows.Add("A6", "05100", "Other Sales", "Income");
            _proxy.Execute("Accounting:Accounts", new Hashtable { { "AccountsSet", first } });

            // A second 05100 breaks a constraint during the merge. The merge works on a copy, so
            // the stored data keeps A5 and not A6.
            Shown shown = Shown.While(() => _proxy.Execute("Accounting:Accounts", new Hashtable { { "AccountsSet", second } }));

            Assert.Equal(new[] { "Accounts" }, shown.Captions);
            Assert.True(_proxy.HandledException);
            Assert.IsType<ConstraintException>(_proxy.Exception);
            Assert.Equal(new[] { _proxy.Exception.Message }, shown.Texts);
            Assert.Null(Accounts().Tables["Accounts"].Rows.Find("A6"));
            // The read just above succeeded, and after it the handled flag and the exception are
            // cleared.
            Assert.False(_proxy.HandledException);
            Assert.Null(_proxy.Exception);
        }
    }
}
