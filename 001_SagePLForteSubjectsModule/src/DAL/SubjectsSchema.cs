/*
 * Holds the module's SQL plumbing: Apply runs the embedded schema script, and Command builds the
 * parameterized commands that the repositories and card index sources use.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.IO;

namespace Sage.PL.Forte.Subjects.DAL
{
    /// <summary>The module's tables, created from the Schema.sql that ships in the assembly.</summary>
    public static class SubjectsSchema
    {
        public static void Apply(DbConnection connection)
        {
            // The whole script is read and sent as a single command text, so all its statements
            // run in one ExecuteNonQuery call.
            using (var stream = typeof(SubjectsSchema).Assembly.GetManifestResourceStream("Sage.PL.Forte.Subjects.DAL.Schema.sql"))
            using (var reader = new StreamReader(stream))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = reader.ReadToEnd();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>A command of the SQL with its values as parameters.</summary>
        internal static DbCommand Command(DbConnection connection, string sql, IDictionary<string, object> parameters = null)
        {
            // The caller owns the returned command and must dispose it.
            var command = connection.CreateCommand();
            command.CommandText = sql;
            if (parameters != null)
                foreach (var value in parameters)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = value.Key;
                    // ADO.NET sends SQL NULL only for DBNull.Value, so a null value, such as a
                    // missing contractor id, becomes DBNull before it is added.
                    parameter.Value = value.Value ?? System.DBNull.Value;
                    command.Parameters.Add(parameter);
                }
            return command;
        }
    }
}
