/*
 * Checks that a new user's first reads work on copies of the shipped SQLite templates for the main
 * library and its index. The library test runs, in order, the group, general and book queries made
 * when a library opens. The index test builds a SearchDatabaseManager around an open connection
 * and runs finds that must return nothing. Each test works on a temporary copy, so the files under
 * src/Resources are never written, and it clears the connection pools before deleting that copy.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace ZensaVel.Tests
{
    public class LibraryTemplateTests
    {
        private static string TemplatePath(string name)
        {
            // Starts in the test output folder and climbs parent folders until one holds
            // src/Resources, so the template is found wherever the build output lands.
            DirectoryInfo dir = new DirectoryInfo(System.AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "src", "Resources")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "src", "Resources", name);
        }

        [Fact]
        public void ShippedLibraryAnswersTheFirstRead()
        {
            string copy = Path.GetTempFileName();
            File.Copy(TemplatePath("Main library.db"), copy, true);
            try
            {
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + copy))
                {
                    connection.Open();
                    // The reads LibraryInfo.Open makes, in its order.
                    List<BooksGroupInfo> groups = new List<BooksGroupInfo>();
                    using (SQLiteCommand command = new SQLiteCommand("SELECT * from groups ORDER BY positionIndex ASC;", connection))
                    using (SQLiteDataReader rdr = command.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            BooksGroupInfo group = new BooksGroupInfo();
                            group.read(rdr);
                            groups.Add(group);
                        }
                    }
                    // The empty template must hold exactly one group, and that group must have a
                    // name.
                    Assert.Single(groups);
                    Assert.False(string.IsNullOrEmpty(groups[0].GroupName));

                    using (SQLiteCommand command = new SQLiteCommand("SELECT * from general;", connection))
                    using (SQLiteDataReader rdr = command.ExecuteReader())
                    {
                        // general must have exactly one row: the first Read succeeds, and the
                        // second Read at the end fails; both indexes in that row start at -1.
                        Assert.True(rdr.Read());
                        Assert.Equal(-1, rdr.GetInt32(rdr.GetOrdinal("currentGroupIndex")));
                        Assert.Equal(-1, rdr.GetInt32(rdr.GetOrdinal("lastReadBookIndex")));
                        Assert.False(rdr.Read());
                    }
                    using (SQLiteCommand command = new SQLiteCommand("select * from books bk where bk.groupID = @groupID;", connection))
                    {
                        // The ID of the template's only group; with no books stored, the query
                        // returns no rows.
                        command.Parameters.AddWithValue("@groupID", groups[0].ID);
                        using (SQLiteDataReader rdr = command.ExecuteReader())
                            Assert.False(rdr.Read());
                    }
                }
            }
            finally
            {
                // Pooled connections can keep the database file open after Dispose, so the pools
                // are cleared before the copy is deleted.
                SQLiteConnection.ClearAllPools();
                File.Delete(copy);
            }
        }

        [Fact]
        public void ShippedIndexAnswersASearchOfSeparatorsWithNoMatches()
        {
            string copy = Path.GetTempFileName();
            File.Copy(TemplatePath("Main library index.db"), copy, true);
            try
            {
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + copy))
                {
                    connection.Open();
                    // The index manager on the shipped template, searched as the library find does.
                    SearchDatabaseManager index = (SearchDatabaseManager)RuntimeHelpers.GetUninitializedObject(typeof(SearchDatabaseManager));
                    System.GC.SuppressFinalize(index);
                    typeof(SearchDatabaseManager).GetField("connection", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(index, connection);
                    Dictionary<string, string> options = new Dictionary<string, string>
                    {
                        { "matchCase", "False" }, { "ignoreDiac", "True" }, { "ignoreHamza", "True" },
                        { "wholeWord", "False" }, { "ConsecutiveWords", "False" }
                    };
                    Assert.Empty(index.find("physics", options, 3));
                    // A query made only of separators and spaces must still return an empty
                    // result.
                    Assert.Empty(index.find(", .", options, 3));
                }
            }
            finally
            {
                SQLiteConnection.ClearAllPools();
                File.Delete(copy);
            }
        }
    }
}
