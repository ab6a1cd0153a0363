/*
 * Runs the library end to end against the accounting data file. It lists an asset-account
 * drop-down with its column widths, looks an account up by display text and formats it, and lists
 * the users and roles. It then changes one department row, saves it and reads it back through a
 * second working set.
 */
using System;
using System.Data;
using Sage.AOF;
using Sage.Data.CRE;
using Sage.Windows.Forms.CRE.Shared;

// Calls the library as a form would, over the accounting data beside this program.
class Program
{
    static void Main()
    {
        ListDataProvider accounts = new ListDataProvider();
        accounts.Command = "Accounting:Accounts";
        accounts.ReturnTableName = "Accounts";
        accounts.SourceTableName = "Accounts";
        accounts.ValueMember = "AccountNumber";
        accounts.DisplayMember = "Description";
        // Keeps only the rows whose AccountType is Asset, so Accounts Payable is not among them.
        accounts.InputParams["AccountType"] = "Asset";
        foreach (DataColumn column in accounts.GridDataSource.Columns)
            Console.Write("{0} ({1})  ", column.ColumnName, accounts.GetDefaultColumnWidth(column.ColumnName));
        Console.WriteLine();
        foreach (DataRow row in accounts.GridDataSource.Rows)
            Console.WriteLine(string.Join("  ", row.ItemArray));

        string value;
        // Display text matches regardless of case, and so does the value itself. The account
        // number found then goes through the field's mask, so under ##-### a value of 01200 prints
        // as 01-200.
        if (accounts.FindExact("accounts receivable", out value))
            Console.WriteLine("'accounts receivable' is account {0}, formatted {1}", value, accounts.Format(value));

        foreach (DataRow row in new SecurityIDsComboDataProvider().GridDataSource.Rows)
            Console.WriteLine("{0}: {1} ({2})", row["Type"], row["Name"], row["ID"]);

        WorkingSet ws = new WorkingSet();
        ws.SetValue("ServiceProxy", new ServiceProxy(CurrentConnectionInfo.GetAccountingInfo(), "Example"));
        DataTable departments = SharedDataHelpers.RetrieveDataTable(ws, "Setup", "Accounting:Departments", "Departments");
        departments.Rows.Find("D20")["Region"] = "West";
        SharedDataHelpers.PersistDataTable(ws, "Setup", "Accounting:Departments", "Departments");

        // This working set holds none of the first one's values, so the row found below is
        // whatever the save left in the process-wide data.
        WorkingSet next = new WorkingSet();
        next.SetValue("ServiceProxy", new ServiceProxy(CurrentConnectionInfo.GetAccountingInfo(), "Example"));
        DataRow saved = SharedDataHelpers.RetrieveDataTable(next, "Setup", "Accounting:Departments", "Departments").Rows.Find("D20");
        Console.WriteLine("Saved and read back: {0}", string.Join("  ", saved.ItemArray));
    }
}
