using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace PostcardDesk.Data;

/// <summary>
/// Lightweight EF Core migration reconciler. Compares the live schema to the EF model and
/// adds only newly introduced tables and columns, so older databases upgrade in place.
/// Table info is read with raw ADO.NET commands on the context's connection.
/// </summary>
public static class SchemaReconciler
{
    /// <summary>
    /// Compares the live schema to the EF Core model for the context's mapped tables and adds any
    /// missing tables and columns. All schema changes are purely additive and nullable-safe, so no
    /// destructive rebuilds are performed. Failures are swallowed by design.
    /// </summary>
    /// <param name="context">EF Core context whose model defines the expected schema.</param>
    public static void Reconcile(DbContext context)
    {
        // Every failure is discarded here, so a partly reconciled schema never stops startup; the
        // next run retries whatever is still missing.
        try
        {
            var connection = context.Database.GetDbConnection();
            // The connection is closed afterwards only if it was opened here, so a connection the
            // caller already held open stays open.
            var wasClosed = connection.State != System.Data.ConnectionState.Open;
            if (wasClosed)
            {
                connection.Open();
            }

            try
            {
                var mappingSource = context.GetService<Microsoft.EntityFrameworkCore.Storage.IRelationalTypeMappingSource>();

                foreach (var entity in context.Model.GetEntityTypes())
                {
                    var identifier = Microsoft.EntityFrameworkCore.Metadata.StoreObjectIdentifier.Create(
                        entity, Microsoft.EntityFrameworkCore.Metadata.StoreObjectType.Table);
                    // Entities without a table mapping, such as views or owned types sharing a
                    // table, have no table identifier and are skipped.
                    if (identifier is null)
                    {
                        continue;
                    }

                    var table = identifier.Value.Name;
                    var existingColumns = GetExistingColumns(connection, table);

                    if (existingColumns.Count == 0)
                    {
                        CreateMissingTable(context, connection, table);
                        continue;
                    }

                    foreach (var property in entity.GetProperties())
                    {
                        var columnName = property.GetColumnName(identifier.Value);
                        // Names are compared case-insensitively, matching SQLite identifier rules,
                        // so "Title" and "title" count as the same column.
                        if (string.IsNullOrEmpty(columnName) || existingColumns.Contains(columnName))
                        {
                            continue;
                        }

                        AddMissingColumn(connection, table, columnName, property, mappingSource);
                    }
                }
            }
            finally
            {
                if (wasClosed)
                {
                    connection.Close();
                }
            }
        }
        catch
        {
        }
    }

    private static HashSet<string> GetExistingColumns(
        System.Data.Common.DbConnection connection,
        string table)
    {
        // Reads table metadata through a raw, parameterless DbCommand.
        var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            using var command = connection.CreateCommand();
            command.CommandText = $"PRAGMA table_info(\"{Escape(table)}\");";
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                columns.Add(reader.GetString(1));
            }
        }
        catch
        {
        }

        return columns;
    }

    private static void AddMissingColumn(
        System.Data.Common.DbConnection connection,
        string table,
        string columnName,
        Microsoft.EntityFrameworkCore.Metadata.IProperty property,
        Microsoft.EntityFrameworkCore.Storage.IRelationalTypeMappingSource mappingSource)
    {
        try
        {
            // The explicit column type wins, then the provider's mapping; TEXT is the last resort
            // when neither gives a store type.
            var storeType = property.GetColumnType()
                            ?? mappingSource.FindMapping(property)?.StoreType
                            ?? "TEXT";

            var sql = $"ALTER TABLE \"{Escape(table)}\" ADD COLUMN \"{Escape(columnName)}\" {storeType}";
            // SQLite rejects ADD COLUMN ... NOT NULL without a default when rows exist, so
            // non-nullable columns get a type-based default.
            if (!property.IsNullable)
            {
                sql += $" NOT NULL DEFAULT {NonNullableDefault(storeType)}";
            }

            using var command = connection.CreateCommand();
            command.CommandText = sql + ";";
            command.ExecuteNonQuery();
        }
        catch
        {
        }
    }

    private static string NonNullableDefault(string storeType)
    {
        var normalized = storeType.ToUpperInvariant();
        // Substring checks follow SQLite affinity naming: "INTEGER", "REAL" or "DECIMAL(18,2)" get
        // 0, while anything else, like "TEXT" or "BLOB", gets ''.
        if (normalized.Contains("INT") || normalized.Contains("REAL") || normalized.Contains("NUM") ||
            normalized.Contains("DEC") || normalized.Contains("DOUB") || normalized.Contains("FLOA"))
        {
            return "0";
        }

        return "''";
    }

    private static void CreateMissingTable(
        DbContext context,
        System.Data.Common.DbConnection connection,
        string table)
    {
        // Runs only the CREATE TABLE and CREATE INDEX statements of the model's create script
        // that target the missing table, leaving every existing row untouched.
        try
        {
            // The full create script is regenerated, then filtered down to statements for this one
            // table, so existing tables are never recreated.
            var statements = SplitSqlStatements(context.Database.GenerateCreateScript());
            foreach (var statement in statements)
            {
                var trimmed = statement.TrimStart();
                if (IsCreateTargeting(trimmed, false, table) || IsCreateTargeting(trimmed, true, table))
                {
                    // Each statement fails independently, so an index that already exists does not
                    // block the rest.
                    try
                    {
                        using var command = connection.CreateCommand();
                        command.CommandText = statement + ";";
                        command.ExecuteNonQuery();
                    }
                    catch
                    {
                    }
                }
            }
        }
        catch
        {
        }
    }

    private static bool IsCreateTargeting(string statement, bool isIndex, string table)
    {
        if (!statement.StartsWith("CREATE ", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var target = "\"" + Escape(table) + "\"";
        // CREATE INDEX and CREATE UNIQUE INDEX are index statements; INDEX elsewhere, as in a column
        // name, is not.
        var isIndexStatement = statement.StartsWith("CREATE INDEX", StringComparison.OrdinalIgnoreCase)
                               || statement.StartsWith("CREATE UNIQUE INDEX", StringComparison.OrdinalIgnoreCase);
        if (!isIndex)
        {
            if (isIndexStatement)
            {
                return false;
            }

            var tableMarker = statement.IndexOf("TABLE", StringComparison.OrdinalIgnoreCase);
            // The quoted name is searched only after the TABLE keyword, e.g. CREATE TABLE "Stamps"
            // (...) matches table Stamps.
            return tableMarker >= 0 && statement.IndexOf(target, tableMarker, StringComparison.Ordinal) >= 0;
        }

        if (!isIndexStatement)
        {
            return false;
        }

        var onMarker = statement.IndexOf(" ON ", StringComparison.OrdinalIgnoreCase);
        // For indexes, the table name is searched after " ON ", so an index name that merely
        // contains the table name does not match.
        return onMarker >= 0 && statement.IndexOf(target, onMarker, StringComparison.Ordinal) >= 0;
    }

    private static IEnumerable<string> SplitSqlStatements(string script)
    {
        // Splitting on every semicolon assumes the generated script has no semicolons inside
        // literals or identifiers.
        foreach (var raw in script.Split(';'))
        {
            var statement = raw.Trim();
            if (statement.Length > 0)
            {
                yield return statement;
            }
        }
    }

    /// <summary>
    /// Doubling embedded quotes keeps the name a single quoted identifier, e.g. a"b becomes "a""b".
    /// </summary>
    private static string Escape(string identifier) => identifier.Replace("\"", "\"\"");
}
