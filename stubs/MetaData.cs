// Stand-in for the metadata and formatting services: field metadata from the MetaData table of the
// accounting data, and formats from its Formats table (a mask: '#' holds one character, anything else
// is a separator, such as "##-###"). The real services are not available here.
using System;
using System.Data;
using Sage.Data.CRE;
using Sage.Data.MetaData;

namespace Sage.Data.MetaData
{
    public interface IDataField
    {
        int DefaultWidth { get; }
        int ColumnSize { get; }
        int FieldLength { get; }
        bool Formatted { get; }
        int CorrespondenceCode { get; }
        int SectionNumber { get; }
    }

    public interface IMetaDataTable
    {
        /// <summary>The field's metadata, or null for an unknown field.</summary>
        IDataField this[string field] { get; }
    }

    public class MetaDataLoader
    {
        public enum ConnectionType
        {
            Accounting
        }

        /// <summary>The table's metadata, or null where the data has none for it.</summary>
        public IMetaDataTable GetMetaData(string table, ConnectionType type)
        {
            DataRow[] rows = FieldRows(table);
            return rows.Length == 0 ? null : new MetaDataTable(rows);
        }

        private static DataRow[] FieldRows(string table)
        {
            DataTable metaData = CurrentConnectionInfo.GetData(CurrentConnectionInfo.GetAccountingInfo()).Tables["MetaData"];
            return Array.FindAll(metaData.Select(), row => string.Equals((string)row["TableName"], table, StringComparison.OrdinalIgnoreCase));
        }

        private class MetaDataTable : IMetaDataTable
        {
            private readonly DataRow[] _rows;

            public MetaDataTable(DataRow[] rows)
            {
                _rows = rows;
            }

            public IDataField this[string field]
            {
                get
                {
                    DataRow row = Array.Find(_rows, r => string.Equals((string)r["FieldName"], field, StringComparison.OrdinalIgnoreCase));
                    return row == null ? null : new DataField(row);
                }
            }
        }

        private class DataField : IDataField
        {
            private readonly DataRow _row;

            public DataField(DataRow row)
            {
                _row = row;
            }

            public int DefaultWidth { get { return (int)_row["DefaultWidth"]; } }
            public int ColumnSize { get { return (int)_row["ColumnSize"]; } }
            public int FieldLength { get { return (int)_row["FieldLength"]; } }
            public bool Formatted { get { return (bool)_row["Formatted"]; } }
            public int CorrespondenceCode { get { return (int)_row["CorrespondenceCode"]; } }
            public int SectionNumber { get { return (int)_row["SectionNumber"]; } }
        }
    }
}

namespace Sage.Business.CRE
{
    public class FormattingService
    {
        /// <summary>Pours the text's characters into the '#' places of the field's mask.</summary>
        public string FormatText(string table, string field, string text)
        {
            string mask = MaskOf(table, field);
            if (mask == null || string.IsNullOrEmpty(text))
                return text;
            System.Text.StringBuilder formatted = new System.Text.StringBuilder();
            int next = 0;
            foreach (char place in mask)
            {
                if (next == text.Length)
                    break;
                formatted.Append(place == '#' ? text[next++] : place);
            }
            return formatted.Append(text.Substring(next)).ToString();
        }

        /// <summary>Drops the separators of the field's mask from the text.</summary>
        public string UnformatText(string table, string field, string text)
        {
            string mask = MaskOf(table, field);
            if (mask == null || string.IsNullOrEmpty(text))
                return text;
            System.Text.StringBuilder unformatted = new System.Text.StringBuilder();
            foreach (char c in text)
            {
                if (c == '#' || mask.IndexOf(c) < 0)
                    unformatted.Append(c);
            }
            return unformatted.ToString();
        }

        /// <summary>The length of the sectionNumber-th run of '#' (from 1) in the format's mask; 0 where there is none.</summary>
        public int GetSectionLength(int correspondenceCode, int sectionNumber)
        {
            string[] sections = System.Text.RegularExpressions.Regex.Split(Mask(correspondenceCode) ?? "", "[^#]+");
            return sectionNumber >= 1 && sectionNumber <= sections.Length ? sections[sectionNumber - 1].Length : 0;
        }

        private static string MaskOf(string table, string field)
        {
            IMetaDataTable metaData = new MetaDataLoader().GetMetaData(table, MetaDataLoader.ConnectionType.Accounting);
            IDataField dataField = metaData == null ? null : metaData[field];
            return dataField == null ? null : Mask(dataField.CorrespondenceCode);
        }

        private static string Mask(int correspondenceCode)
        {
            DataTable formats = CurrentConnectionInfo.GetData(CurrentConnectionInfo.GetAccountingInfo()).Tables["Formats"];
            DataRow row = Array.Find(formats.Select(), r => (int)r["CorrespondenceCode"] == correspondenceCode);
            return row == null ? null : (string)row["Mask"];
        }
    }
}
