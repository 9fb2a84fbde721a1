/*
 * Runs a SQL script read from a stream as separate commands on one caller-supplied DbCommand,
 * cutting the text at every ';' and skipping empty pieces.
 */
using System;
using System.Data.Common;
using System.IO;

namespace LorneTro.Data.Internal
{
    internal static class SqlScriptExecutor
    {
        public static void Execute(Stream stream, DbCommand cmd)
        {
            var sql = (new StreamReader(stream)).ReadToEnd();
            if (string.IsNullOrEmpty(sql)) return;

            // The split is purely textual, so a ';' inside a string literal also ends a statement.
            var statements = sql.Split(';');
            if (statements.Length == 0) return;

            foreach (var statement in statements)
            {
                if (string.IsNullOrEmpty(statement)) continue;
                cmd.CommandText = statement;
                cmd.ExecuteNonQuery();
            }

        }
    }
}
