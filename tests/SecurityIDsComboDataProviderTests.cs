/*
 * Checks the user-and-role list: its columns, roles before users, which column is displayed and
 * which are hidden, and that Requery builds a new table. Listing only one kind renames the name
 * column and hides the type.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace Sage.Windows.Forms.CRE.Shared.Tests
{
    public class SecurityIDsComboDataProviderTests
    {
        /// <summary>
        /// A DBNull cell would make the string cast throw.
        /// </summary>
        private static string[] Row(DataRow row)
        {
            return row.ItemArray.Cast<string>().ToArray();
        }

        [Fact]
        public void UsersAndRolesAreListedRolesFirst()
        {
            SecurityIDsComboDataProvider provider = new SecurityIDsComboDataProvider();
            DataTable ids = provider.GridDataSource;

            Assert.Equal(new[] { "ID", "Type", "Name", "Description" }, ids.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "7E2D8B63-1F5C-4D9B-8A4F-2B3C4D5E6F01", "Role", "Accountants", "Post and review entries" }, Row(ids.Rows[0]));
            Assert.Equal(new[] { "5D1C7A52-0E4B-4C8A-9F3E-1A2B3C4D5E02", "User", "jsmith", "Jane Smith" }, Row(ids.Rows[3]));
            // There are two roles and two users, so row 3 is the last user.
            Assert.Equal(4, ids.Rows.Count);
            Assert.Equal("Name", provider.DefaultDisplayMember);
            Assert.Equal(new[] { "ID" }, provider.HiddenColumns.Cast<string>());

            bool requeried = false;
            provider.DataSourceRequeried += delegate { requeried = true; };
            provider.Requery();
            Assert.True(requeried);
            // Requery swaps in a different table object holding the same four rows.
            Assert.NotSame(ids, provider.GridDataSource);
            Assert.Equal(4, provider.GridDataSource.Rows.Count);
        }

        [Fact]
        public void ListingOneKindNamesTheColumnAfterItAndHidesTheType()
        {
            // (false, true) lists roles only and (true, false) users only, as the rows below show.
            SecurityIDsComboDataProvider roles = new SecurityIDsComboDataProvider(false, true);
            SecurityIDsComboDataProvider users = new SecurityIDsComboDataProvider(true, false);

            Assert.Equal("Role Name", roles.DefaultDisplayMember);
            Assert.Equal(new[] { "Accountants", "Managers" }, roles.GridDataSource.Rows.Cast<DataRow>().Select(r => (string)r["Role Name"]));
            // With only one kind listed the Type column says nothing, so it joins ID among the
            // hidden columns.
            Assert.Equal(new[] { "ID", "Type" }, roles.HiddenColumns.Cast<string>());
            Assert.Equal("User Name", users.DefaultDisplayMember);
            Assert.Equal(new[] { "admin", "jsmith" }, users.GridDataSource.Rows.Cast<DataRow>().Select(r => (string)r["User Name"]));
        }
    }
}
