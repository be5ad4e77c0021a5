// Stand-in for the Kendo data source wrappers: binds the grid's request and applies it on the server.
using System.Collections;
using System.Globalization;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Text.RegularExpressions;
using Kendo.Mvc.UI;
using Microsoft.AspNetCore.Mvc;

namespace Kendo.Mvc.UI
{
    /// <summary>
    /// Binds the request from the grid's top-level values (page, pageSize, sort, group, filter).
    /// </summary>
    public class DataSourceRequestAttribute : ModelBinderAttribute
    {
        public DataSourceRequestAttribute() { Name = ""; }
    }

    /// <summary>
    /// The real Kendo request holds Sorts, Groups, Filters and Aggregates as descriptor lists; this
    /// stub keeps sort, group and filter as the raw strings the grid posts and has no aggregates.
    /// </summary>
    public class DataSourceRequest
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
        public string Sort { get; set; }
        public string Group { get; set; }
        public string Filter { get; set; }
    }

    /// <summary>
    /// Unlike the real Kendo class, which also carries AggregateResults and Errors, this stub has
    /// only Data and Total.
    /// </summary>
    public class DataSourceResult
    {
        public IEnumerable Data { get; set; }
        public int Total { get; set; }
    }
}

namespace Kendo.Mvc.Extensions
{
    public static class QueryableExtensions
    {
        private static readonly Dictionary<string, string> Operators = new Dictionary<string, string>
        {
            ["eq"] = "{0} == {1}", ["neq"] = "{0} != {1}", ["lt"] = "{0} < {1}", ["lte"] = "{0} <= {1}", ["gt"] = "{0} > {1}",
            ["gte"] = "{0} >= {1}", ["contains"] = "{0}.Contains({1})", ["doesnotcontain"] = "!{0}.Contains({1})",
            ["startswith"] = "{0}.StartsWith({1})", ["endswith"] = "{0}.EndsWith({1})", ["isnull"] = "{0} == null",
            ["isnotnull"] = "{0} != null", ["isempty"] = "{0} == \"\"", ["isnotempty"] = "{0} != \"\""
        };

        public static DataSourceResult ToDataSourceResult(this IEnumerable enumerable, DataSourceRequest request)
        {
            var query = enumerable.AsQueryable();
            var values = new List<object>();
            if (!string.IsNullOrEmpty(request.Filter)) query = query.Where(Filter(query.ElementType, request.Filter, values), values.ToArray());
            var total = query.Count();
            var groups = Descriptors(query.ElementType, request.Group);
            var order = string.Join(",", groups.Concat(Descriptors(query.ElementType, request.Sort)).Select(d => $"{d.Property.Name} {d.Direction}"));
            if (order != "") query = query.OrderBy(order);
            if (request.PageSize > 0) query = query.Skip((request.Page - 1) * request.PageSize).Take(request.PageSize);
            return new DataSourceResult { Data = Group(query.ToDynamicList(), groups.Select(d => d.Property).ToList()), Total = total };
        }

        /// <summary>
        /// Reads "Field-asc~Field2-desc".
        /// </summary>
        private static IEnumerable<(PropertyInfo Property, string Direction)> Descriptors(Type type, string value) =>
            (value ?? "").Split('~', StringSplitOptions.RemoveEmptyEntries).Select(d => d.Split('-')).Select(d => (type.GetProperty(d[0]), d[1])).ToList();

        /// <summary>
        /// Turns "Field~op~value~and~(...)" into a predicate whose values, of their properties' types, go
        /// into <paramref name="values"/>. Strings compare ignoring case.
        /// </summary>
        private static string Filter(Type type, string filter, List<object> values)
        {
            var tokens = Regex.Matches(filter, @"[()]|(datetime)?'(?:[^']|'')*'|[^~()']+").Select(m => m.Value).ToList();
            var predicate = "";
            for (var i = 0; i < tokens.Count; i++)
            {
                if (tokens[i] is "(" or ")" or "and" or "or")
                {
                    predicate += $" {tokens[i]} ";
                    continue;
                }
                var property = type.GetProperty(tokens[i]);
                var op = tokens[++i];
                var value = i + 1 < tokens.Count && tokens[i + 1] is not (")" or "and" or "or") ? Value(tokens[++i], property.PropertyType) : null;
                var left = value is string ? $"({property.Name} ?? \"\").ToLower()" : property.Name;
                values.Add(value is string text ? text.ToLower() : value);
                predicate += string.Format(Operators[op], left, "@" + (values.Count - 1));
            }
            return predicate;
        }

        private static object Value(string token, Type type) => token == "null" ? null : Convert.ChangeType(
            token.StartsWith("datetime'") ? DateTime.ParseExact(token[9..^1], "yyyy-MM-ddTHH-mm-ss", CultureInfo.InvariantCulture)
                : token.StartsWith('\'') ? token[1..^1].Replace("''", "'") : token,
            Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);

        /// <summary>
        /// Each group's Aggregates is always an empty object in this stub, while real Kendo
        /// grouping fills it from the requested aggregates.
        /// </summary>
        private static IEnumerable Group(IEnumerable<object> rows, List<PropertyInfo> properties) =>
            properties.Count == 0 ? rows.ToList() : rows.GroupBy(properties[0].GetValue).Select(g => new
            {
                Member = properties[0].Name,
                g.Key,
                HasSubgroups = properties.Count > 1,
                Items = Group(g, properties.Skip(1).ToList()),
                Aggregates = new { }
            }).ToList();
    }
}

namespace Kendo.Core.Export
{
    public class ExportColumnSettings
    {
        public string Field { get; set; }
        public string Title { get; set; }
    }
}
