/*
 * Creates the SQLite-backed TontinardSQLiteDBContext that the Entity Framework Core design-time
 * tools request through IDesignTimeDbContextFactory, using a fixed local file by default. The
 * dispose members hold no resources and only set a flag.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using System;

namespace TontinardStandaloneDB.CustomDbContext
{
    public class ApplicationDbContextFactory : IDesignTimeDbContextFactory<TontinardSQLiteDBContext>, IDisposable
    {
        private bool _disposed;
        public TontinardSQLiteDBContext CreateDbContext(String[] args)
        {
            var SQLiteconnectionString = "Data Source=TontinardStandaloneDB_DUMMY.compta";
            // use this if to choose database from the arguments list
            if (args != null && args.Length != 0 && args[0].ToLower().StartsWith("Data Source=".ToLower()))
            {
                // Used only when the first argument starts with "Data Source=" in any letter case,
                // e.g. "data source=test.db"; an empty argument list keeps the default file.
                SQLiteconnectionString = args[0];
            }

            var optionsBuilder = new DbContextOptionsBuilder<TontinardSQLiteDBContext>();
            optionsBuilder.UseSqlite(SQLiteconnectionString);
            return new TontinardSQLiteDBContext(optionsBuilder.Options);
        }

        #region "IDisposable"
        ~ApplicationDbContextFactory()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) { return; }

            _disposed = true;
        }
        #endregion
    }
}
