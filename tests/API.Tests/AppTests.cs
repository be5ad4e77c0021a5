/*
 * Runs the whole app in memory through WebApplicationFactory and checks rendered pages, the grid's
 * JSON read action and the file exports over HTTP. Bodies are posted URL-encoded, the way the grid
 * and the export form send them. Grid responses are read with PascalCase names such as Data and
 * Total because Program turns the JSON naming policy off. The export tests post the column
 * settings that the controller itself supplies, so the expected headers follow that list.
 */
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc.Testing;
using MiniExcelLibs;
using Xunit;

namespace API.Tests
{
    public class AppTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// Builds indexed fields such as
        /// columnSettings[0].Field=…&amp;columnSettings[0].Title=…&amp;, the shape that model
        /// binding needs to fill a list. The trailing ampersand lets the other fields be appended
        /// directly.
        /// </summary>
        private static readonly string Columns = string.Concat(Controllers.HomeController.GetColumnsSettings()
            .Select((c, i) => $"columnSettings[{i}].Field={c.Field}&columnSettings[{i}].Title={c.Title}&"));

        private readonly HttpClient client = factory.CreateClient();

        private Task<HttpResponseMessage> Post(string url, string form) =>
            client.PostAsync(url, new StringContent(form, null, "application/x-www-form-urlencoded"));

        /// <summary>
        /// Posts to the grid's read action and parses the body as a DataSourceResult with Data and
        /// Total.
        /// </summary>
        private async Task<JsonNode> Grid(string form) =>
            JsonNode.Parse(await (await Post("/Home/_GridIndex", form)).Content.ReadAsStringAsync());

        [Fact]
        public async Task PageRendersInLayoutWithMenu()
        {
            var html = await client.GetStringAsync("/Home/Privacy");
            Assert.Contains("<h1>Privacy</h1>", html);
            // The top item has no URL, so its text is not wrapped in a link, and its children
            // render as a nested list.
            Assert.Contains("<ul id=\"Menu\"><li>Grid<ul><li><a href=\"/Home/GridIndex\">Grid</a>", html);
            Assert.Contains("<a href=\"https://www.telerik.com/forums/product/aspnet_mvc\"><span class=\"k-sprite 2\"></span>Forums</a>", html);
            // The Right direction is written in lower case in the script that starts the menu.
            Assert.Contains("$(\"#Menu\").kendoMenu({direction:\"right\"})", html);
        }

        [Fact]
        public async Task ErrorShowsRequestId()
        {
            // Only requires that some non-empty request id is shown.
            Assert.Matches("Request ID: <code>.+</code>", await client.GetStringAsync("/Home/Error"));
        }

        [Fact]
        public async Task GridFiltersSortsAndPages()
        {
            // The parenthesised pair is OR-ed with a date test. Datetime values use hyphens in the
            // time part to match the parser's pattern, and string values compare ignoring case, so
            // 'n156' also matches upper-case order numbers.
            var result = await Grid("filter=(OrderNo~contains~'n156'~and~Total~gt~80)~or~Date~lt~datetime'2024-01-28T00-00-00'"
                + "&sort=OrderNo-desc&page=2&pageSize=3");
            Assert.Equal(4, (int)result["Total"]);
            // Four orders match, so page 2 of size 3 skips three and holds only the fourth in
            // descending order number, which is order 1.
            Assert.Equal([1], result["Data"].AsArray().Select(r => (int)r["OrderID"]));
        }

        [Fact]
        public async Task GridGroups()
        {
            var groups = (await Grid("group=Date-asc&sort=Total-desc"))["Data"].AsArray();
            // Grouping puts Date first in the sort order, so the groups come back ascending, with
            // keys as ISO date strings.
            Assert.Equal(["2024-01-27T00:00:00", "2025-02-26T00:00:00"], groups.Select(g => (string)g["Key"]));
            Assert.All(groups, g => Assert.Equal("Date", (string)g["Member"]));
            Assert.False((bool)groups[0]["HasSubgroups"]);
            // Within a group, the Total-desc sort orders the rows.
            Assert.Equal([5, 4, 3], groups[1]["Items"].AsArray().Select(r => (int)r["OrderID"]));
        }

        [Fact]
        public async Task GridPageRendersGridAndExportForm()
        {
            var html = await client.GetStringAsync("/Home/GridIndex");
            Assert.Contains("<div id=\"grid\"></div>", html);
            Assert.Contains("url: \"/Home/_GridIndex\"", html);
            // The export form carries the column settings as hidden inputs, and index 3 is the
            // Total column.
            Assert.Contains("<input type=\"hidden\" name=\"columnSettings[3].Title\" value=\"Total\" />", html);
        }

        [Fact]
        public async Task ExportsFilteredSelectionAsCsv()
        {
            // %3E encodes '>', so the filter reads Total > 80. Both selected ids are sent as
            // repeated fields, yet the expected body holds only order 1.
            var response = await Post("/Home/ExportServer", Columns + "format=csv&title=Orders&filter=Total+%3E+80&selectedIds=1&selectedIds=3");
            Assert.Equal("Orders.csv", response.Content.Headers.ContentDisposition.FileName);
            // Titles and dates that contain a space are quoted, and the date is written with a
            // space before the time.
            Assert.Equal("\"Order ID\",\"Order No\",Date,Total\r\n1,SO-N1508,\"2024-01-27 00:00:00\",110.08\r\n",
                await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ExportsAllOrdersAsXlsx()
        {
            var response = await Post("/Home/ExportServer", Columns + "format=xlsx&title=Orders");
            Assert.Equal("Orders.xlsx", response.Content.Headers.ContentDisposition.FileName);
            // Reads the xlsx back with MiniExcel, using the first row as keys, so each row's keys
            // are the column titles.
            var rows = (await response.Content.ReadAsStreamAsync()).Query(useHeaderRow: true).Cast<IDictionary<string, object>>().ToList();
            Assert.Equal(["Order ID", "Order No", "Date", "Total"], rows[0].Keys);
            Assert.Equal(5, rows.Count);
        }
    }
}
