// Stand-in for the controls library's drop-down contract: the members that a drop-down calls on its
// data provider. The real controls library is not available here.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;

namespace Sage.Windows.Forms.CRE.Controls
{
    public interface IListDataProvider
    {
        void Validate(object sender, CancelEventArgs e);
        event EventHandler DataSourceRequeried;
        DataTable GridDataSource { get; }
        string MetaDataTableName { get; }
        string DefaultValueMember { get; }
        string DefaultDisplayMember { get; }
        DataRow GetRow(object value);
        StringCollection ColumnHeadings { get; }
        StringCollection HiddenColumns { get; }
        int GetDefaultColumnWidth(string strColumn);
        int GetMaxColumnWidth(string strColumn);
        bool FindExact(string text, out string value);
        string Format(string text);
        void Requery();
        IComparer GetComparer(string strColumnName);
    }
}
