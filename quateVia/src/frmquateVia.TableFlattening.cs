/*
 * Turns an array of records into a DataTable of string columns by reflection, so arbitrary record
 * types can be shown as a table. BuildFlattenedDataTable is the entry point. If the element type
 * has exactly one qualifying List<T> property, it hands off to BuildFlattenedDataTableFromBatches,
 * which writes one row per inner item and repeats the outer record's values on each row. Otherwise
 * CollectFlattenedColumns turns nested properties into dotted column names, each paired with a
 * property chain. GetChainValue then reads each cell through its chain and FormatTableCellValue
 * renders it as text.
 */
using RentaVex;
using GaldaLin;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using NJsonSchema;
using nsoftware.IPWorks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using static quateVia.frmquateVia;
using Timer = System.Windows.Forms.Timer;

namespace quateVia
{
    public partial class frmquateVia : Form
    {
        /// <summary>
        /// Walks readable, non-indexer public properties depth-first and appends a column name and
        /// property chain for each leaf. Class-typed properties recurse with a longer name, for
        /// example Address.City. Simple types and non-string collections become single columns.
        /// </summary>
        private static void CollectFlattenedColumns(
      Type type,
      string namePrefix,
      List<PropertyInfo> chainPrefix,
      List<(string ColumnName, PropertyInfo[] Chain)> result,
      HashSet<Type> typesOnPath,
      int depth)
        {
            // Callers start at depth 0, so a chain can be at most six properties long before
            // recursion stops.
            const int maxDepth = 5;

            // typesOnPath holds the types on the current recursion path. Add fails when the type
            // already appears above, which stops cycles such as a Node whose Parent is a Node.
            if (depth > maxDepth || !typesOnPath.Add(type))
                return;

            foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!prop.CanRead || prop.GetIndexParameters().Length > 0)
                    continue;

                var pt = prop.PropertyType;
                // Unwrapping Nullable<T> lets an int? be classified the same way as an int.
                var underlying = Nullable.GetUnderlyingType(pt);
                var effectiveType = underlying ?? pt;
                var columnName = string.IsNullOrEmpty(namePrefix) ? prop.Name : $"{namePrefix}.{prop.Name}";
                var chain = new List<PropertyInfo>(chainPrefix) { prop };

                bool isSimple = IsSimpleType(effectiveType);
                // A string implements IEnumerable, so it is excluded here to keep it a plain
                // column. Other collections are not expanded into columns but are rendered into a
                // single cell.
                bool isEnumerableForTable = effectiveType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(effectiveType);

                if (isSimple || isEnumerableForTable)
                {
                    result.Add((columnName, chain.ToArray()));
                    continue;
                }

                if (effectiveType.IsClass)
                {
                    // Same type reached again via a different property path—still recurse (depth cap limits growth).
                    CollectFlattenedColumns(effectiveType, columnName, chain, result, typesOnPath, depth + 1);
                    continue;
                }

                // Value types that are neither simple nor enumerable, such as custom structs,
                // become one column rendered by ToString.
                result.Add((columnName, chain.ToArray()));
            }

            // Removing the type on the way out lets sibling branches reach it again, so only
            // ancestors are blocked.
            typesOnPath.Remove(type);
        }

        /// <summary>
        /// A null at any intermediate step returns null instead of throwing. Exceptions from
        /// getters still propagate to the callers, which catch them.
        /// </summary>
        private static object GetChainValue(object instance, PropertyInfo[] chain)
        {
            object current = instance;
            foreach (var prop in chain)
            {
                if (current == null)
                    return null;
                current = prop.GetValue(current);
            }
            return current;
        }

        private static string FormatTableCellValue(object value)
        {
            // Null values and empty collections both give an empty cell, so the two cases cannot
            // be told apart in the table.
            if (value == null)
                return string.Empty;

            // This check must come before the IEnumerable test, or a string would be split into
            // its characters.
            if (value is string s)
                return s;

            if (value is IEnumerable ien)
            {
                var list = ien.Cast<object>().ToList();
                if (list.Count == 0)
                    return string.Empty;

                // Nulls become empty segments, so the list [1, null, 3] renders as "1, , 3".
                if (list.All(i => i == null || IsSimpleType(i.GetType())))
                    return string.Join(", ", list.Select(i => i?.ToString() ?? ""));

                // Collections with complex elements are serialized to JSON. If serialization
                // fails, the cell shows a count such as "[4 items]".
                try
                {
                    return JsonConvert.SerializeObject(list);
                }
                catch
                {
                    return $"[{list.Count} items]";
                }
            }

            return value.ToString();
        }


        /// <summary>
        /// One non-indexer property whose type is <c>List&lt;T&gt;</c> where T is not a simple CLR type
        /// (e.g. MultidayApiHeader with a <c>Message</c> chunk list).
        /// </summary>
        private static PropertyInfo FindBatchListProperty(Type type)
        {
            var fields = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Where(p => p.PropertyType.IsGenericType
                            && p.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                .Where(p => !IsSimpleType(p.PropertyType.GetGenericArguments()[0]))
                .ToArray();
            // Zero or several candidates both give null, so the batch layout is used only when the
            // property type is exactly List<T> and only one such property exists.
            return fields.Length == 1 ? fields[0] : null;
        }

        /// <summary>
        /// Outer record (e.g. header) fields first, then each inner item (e.g. chunk) in separate rows.
        /// </summary>
        private static System.Data.DataTable BuildFlattenedDataTableFromBatches(
            Array wrapperRecords,
            Type wrapperType,
            PropertyInfo listProperty)
        {
            var innerType = listProperty.PropertyType.GetGenericArguments()[0];

            var innerCollected = new List<(string ColumnName, PropertyInfo[] Chain)>();
            CollectFlattenedColumns(
                innerType,
                "",
                new List<PropertyInfo>(),
                innerCollected,
                new HashSet<Type>(),
                0);

            // Outer columns are only the wrapper's direct properties and are not flattened.
            // Complex values therefore go through FormatTableCellValue as single cells.
            var outerSelected = wrapperType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p != listProperty)
            .Select(p => (ColumnName: p.Name, Chain: new[] { p }))
            .ToList();

            var table = new System.Data.DataTable();
            foreach (var c in outerSelected)
                table.Columns.Add(c.ColumnName, typeof(string));

            // If an inner column has the same name as an outer one, only one column exists. The
            // inner value is written later in each row and overwrites the outer value.
            foreach (var c in innerCollected)
            {
                if (!table.Columns.Contains(c.ColumnName))
                    table.Columns.Add(c.ColumnName, typeof(string));
            }

            foreach (var wrapper in wrapperRecords)
            {
                // A wrapper whose list is null or empty adds no rows, so that wrapper does not
                // appear in the table at all.
                if (!(listProperty.GetValue(wrapper) is System.Collections.IEnumerable enumerable))
                    continue;

                // Two wrappers holding 2 and 3 items produce 5 rows, each carrying its own
                // wrapper's outer values.
                foreach (var item in enumerable)
                {
                    var row = table.NewRow();
                    foreach (var c in outerSelected)
                    {
                        object val;
                        // A throwing getter leaves an empty cell instead of aborting the whole
                        // table.
                        try { val = GetChainValue(wrapper, c.Chain); }
                        catch { val = null; }
                        row[c.ColumnName] = FormatTableCellValue(val);
                    }

                    foreach (var c in innerCollected)
                    {
                        object val;
                        try { val = GetChainValue(item, c.Chain); }
                        catch { val = null; }
                        row[c.ColumnName] = FormatTableCellValue(val);
                    }

                    table.Rows.Add(row);
                }
            }

            return table;
        }


        private static System.Data.DataTable BuildFlattenedDataTable(
            Array records,
            Type elementType)
        {
            // The batch layout takes priority, and the plain flattening below runs only when no
            // single list property is found.
            var batchProperty = FindBatchListProperty(elementType);
            if (batchProperty != null)
                return BuildFlattenedDataTableFromBatches(records, elementType, batchProperty);

            var selected = new List<(string ColumnName, PropertyInfo[] Chain)>();
            CollectFlattenedColumns(
                elementType,
                "",
                new List<PropertyInfo>(),
                selected,
                new HashSet<Type>(),
                0);

            var table = new System.Data.DataTable();
            foreach (var column in selected)
                table.Columns.Add(column.ColumnName, typeof(string));

            // Each record produces exactly one row. Because the Array is non-generic, each item is
            // typed as object.
            foreach (var item in records)
            {
                var row = table.NewRow();
                foreach (var column in selected)
                {
                    object val;
                    try
                    {
                        val = GetChainValue(item, column.Chain);
                    }
                    catch
                    {
                        val = null;
                    }
                    row[column.ColumnName] = FormatTableCellValue(val);
                }
                table.Rows.Add(row);
            }
            return table;
        }
    }
}
