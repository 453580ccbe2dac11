/*
 * Stores per-user keys in a PWCUser database table, matched by SID, using plain ADO.NET over the
 * provider named inside the entity connection string from Config. Reads load the whole table and
 * filter in memory. Writes send all seven fields as parameters, with null sent as DBNull. Every
 * call opens its own connection and disposes it before returning, so no connection or transaction
 * spans calls, and a caller that changes a user must call Update, or Add for a new one, to persist
 * it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.Linq;

namespace PasswordChanger
{
    // A user's session key, reset key and recovery address, kept by SID in the PWCUser table (PWCUser.sql)
    // of the database that Config.ConnectionString names
    public class PWCUser
    {
        public string SID { get; set; }
        public string PrincipalName { get; set; }
        public string AltEmail { get; set; }
        public Guid? SessionKey { get; set; }
        public DateTime? SessionKeyCreated { get; set; }
        public Guid? ResetKey { get; set; }
        public DateTime? ResetKeyCreated { get; set; }

        //Returns the one user that matches, or null
        public static PWCUser GetSingle(Func<PWCUser, bool> predicate)
        {
            // Every row is read before the predicate runs, so a lookup costs the same whatever the
            // predicate.
            List<PWCUser> users = new List<PWCUser>();
            using (DbConnection connection = Open())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT SID, PrincipalName, AltEmail, SessionKey, SessionKeyCreated, ResetKey, ResetKeyCreated FROM PWCUser";
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        users.Add(new PWCUser
                        {
                            SID = (string)Value(reader, 0),
                            PrincipalName = (string)Value(reader, 1),
                            AltEmail = (string)Value(reader, 2),
                            SessionKey = (Guid?)Value(reader, 3),
                            SessionKeyCreated = (DateTime?)Value(reader, 4),
                            ResetKey = (Guid?)Value(reader, 5),
                            ResetKeyCreated = (DateTime?)Value(reader, 6)
                        });
                    }
                }
            }
            // SingleOrDefault returns null when no row matches but throws
            // InvalidOperationException when two or more do, so a predicate must pick out at most
            // one user.
            return users.SingleOrDefault(predicate);
        }

        public void Add()
        {
            Execute("INSERT INTO PWCUser (SID, PrincipalName, AltEmail, SessionKey, SessionKeyCreated, ResetKey, ResetKeyCreated) " +
                "VALUES (@SID, @PrincipalName, @AltEmail, @SessionKey, @SessionKeyCreated, @ResetKey, @ResetKeyCreated)");
        }

        public void Update()
        {
            // SID alone identifies the row and is never changed; if no row has this SID,
            // ExecuteNonQuery affects zero rows, and since that count is not read, the call still
            // returns normally.
            Execute("UPDATE PWCUser SET PrincipalName = @PrincipalName, AltEmail = @AltEmail, SessionKey = @SessionKey, " +
                "SessionKeyCreated = @SessionKeyCreated, ResetKey = @ResetKey, ResetKeyCreated = @ResetKeyCreated WHERE SID = @SID");
        }

        private void Execute(string sql)
        {
            using (DbConnection connection = Open())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                AddParameter(command, "@SID", SID);
                AddParameter(command, "@PrincipalName", PrincipalName);
                AddParameter(command, "@AltEmail", AltEmail);
                AddParameter(command, "@SessionKey", SessionKey);
                AddParameter(command, "@SessionKeyCreated", SessionKeyCreated);
                AddParameter(command, "@ResetKey", ResetKey);
                AddParameter(command, "@ResetKeyCreated", ResetKeyCreated);
                command.ExecuteNonQuery();
            }
        }

        private static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            // A null field becomes DBNull.Value, because ADO.NET treats a parameter whose Value is
            // null as not supplied rather than as SQL NULL.
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        private static object Value(DbDataReader reader, int column)
        {
            // Turns DBNull into null so the casts in GetSingle to Guid? and DateTime? give null
            // for empty columns; a boxed Guid or DateTime unboxes into its nullable type.
            return reader.IsDBNull(column) ? null : reader.GetValue(column);
        }

        //Opens the provider connection of the entity connection string
        private static DbConnection Open()
        {
            // The builder splits the entity string into the provider invariant name and the inner
            // provider connection string; DbProviderFactories then creates that provider's
            // connection.
            EntityConnectionStringBuilder builder = new EntityConnectionStringBuilder(Config.ConnectionString);
            DbConnection connection = DbProviderFactories.GetFactory(builder.Provider).CreateConnection();
            connection.ConnectionString = builder.ProviderConnectionString;
            connection.Open();
            return connection;
        }
    }
}
