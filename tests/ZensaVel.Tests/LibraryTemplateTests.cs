using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace ZensaVel.Tests
{
    public class LibraryTemplateTests
    {
        private static string TemplatePath(string name)
        {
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
                    Assert.Single(groups);
                    Assert.False(string.IsNullOrEmpty(groups[0].GroupName));

                    using (SQLiteCommand command = new SQLiteCommand("SELECT * from general;", connection))
                    using (SQLiteDataReader rdr = command.ExecuteReader())
                    {
                        Assert.True(rdr.Read());
                        Assert.Equal(-1, rdr.GetInt32(rdr.GetOrdinal("currentGroupIndex")));
                        Assert.Equal(-1, rdr.GetInt32(rdr.GetOrdinal("lastReadBookIndex")));
                        Assert.False(rdr.Read());
                    }
                    using (SQLiteCommand command = new SQLiteCommand("select * from books bk where bk.groupID = @groupID;", connection))
                    {
                        command.Parameters.AddWithValue("@groupID", groups[0].ID);
                        using (SQLiteDataReader rdr = command.ExecuteReader())
                            Assert.False(rdr.Read());
                    }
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
