/*
 * Extension that tells whether an exception chain ends in a SqliteException carrying specific
 * error codes.
 */
using Microsoft.Data.Sqlite;
using System;

namespace TontinardApp.Utils
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// Follows InnerException to the deepest exception, or returns ex if it has none.
        /// </summary>
        private static Exception GetInnermostException(Exception ex)
        {
            while (ex.InnerException != null)
                ex = ex.InnerException;

            return ex;
        }

        /// <summary>
        /// Both codes must match; any other innermost exception type gives false.
        /// </summary>
        public static bool IsUniqueConstraintViolation(this Exception ex)
        {
            var sqliteEx = GetInnermostException(ex) as SqliteException;

            return sqliteEx != null
                && sqliteEx.SqliteExtendedErrorCode == 2067
                && sqliteEx.SqliteErrorCode == 19;
        }
    }
}
