using System.Linq;
using QuadeVan.Models;

// The tests share one database, and the receipts they make draw on its shared numbering: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace QuadeVan.Tests
{
    /// <summary>
    /// Plain SQL on the test database for the rows a test sets up; values always go as parameters ({0}, {1} ...).
    /// </summary>
    public static class Db
    {
        public static void Sql(string sql, params object[] args)
        {
            using (var db = new QuadeVanEntities())
                db.Database.ExecuteSqlCommand(sql, args);
        }

        public static int Scalar(string sql, params object[] args)
        {
            using (var db = new QuadeVanEntities())
                return db.Database.SqlQuery<int>(sql, args).Single();
        }
    }
}
