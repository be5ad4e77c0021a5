/*
 * Serves the MVC pages, the JSON data behind a Kendo grid of orders, and a server-side export of
 * those orders to a file. The grid and export endpoints each build the same five-order list in
 * memory. The grid passes it through Kendo's DataSourceRequest processing. The export narrows it
 * by an optional Dynamic LINQ filter string, then by optional chosen IDs, before handing it to
 * ExportToFileService.
 */
using Microsoft.AspNetCore.Mvc;
using System.Diagnostics;
using System.Linq.Dynamic.Core;
using API.Models;
using Kendo.Core.Export;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;

namespace API.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Shared by every export request; with both options off, client-sent filter strings cannot
        /// use new to build arbitrary types or resolve types by their short name.
        /// </summary>
        private static readonly ParsingConfig FilterParsingConfig = new ParsingConfig
        {
            AllowNewToEvaluateAnyType = false,
            ResolveTypesBySimpleName = false
        };

        public IActionResult Index()
        {
            return View();
        }

        public IActionResult Privacy()
        {
            return View();
        }

        /// <summary>
        /// Caching is switched off entirely so each error page shows the identifier of its own
        /// request rather than a stored copy.
        /// </summary>
        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            // Prefers the current Activity's trace id and falls back to ASP.NET Core's per-request
            // TraceIdentifier when no Activity is running.
            return View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }

        public IActionResult GridIndex()
        {
            return View();
        }

        /// <summary>
        /// ToDataSourceResult applies the request's paging, sorting, filtering and grouping to the
        /// in-memory list, so nothing here narrows the list itself before it is returned as JSON.
        /// </summary>
        public IActionResult _GridIndex([DataSourceRequest] DataSourceRequest request)
        {
            var data = new List<OrderModel>
                {
                    new OrderModel
                    {
                        OrderID = 1,
                        OrderNo = "SO-N1508",
                        Date = new DateTime(2024, 1, 27),
                        Total = 110.08m

                    },
                    new OrderModel
                    {
                        OrderID = 2,
                        OrderNo = "SO-N1509",
                        Date = new DateTime(2024, 1, 27),
                        Total = 89m

                    },
                    new OrderModel
                    {
                        OrderID = 3,
                        OrderNo = "SO-N1560",
                        Date = new DateTime(2025, 2, 26),
                        Total = 56.99m

                    },
                    new OrderModel
                    {
                        OrderID = 4,
                        OrderNo = "SO-N1561",
                        Date = new DateTime(2025, 2, 26),
                        Total = 89m

                    },
                    new OrderModel
                    {
                        OrderID = 5,
                        OrderNo = "SO-N1562",
                        Date = new DateTime(2025, 2, 26),
                        Total = 165.99m

                    }
                };

            return Json(data.ToDataSourceResult(request));
        }

        /// <summary>
        /// Each Field matches an OrderModel property name, and Title is the header text for that
        /// column.
        /// </summary>
        public static List<ExportColumnSettings> GetColumnsSettings()
        {
            return new List<ExportColumnSettings>
            {
                new ExportColumnSettings { Field = "OrderID", Title = "Order ID" },
                new ExportColumnSettings { Field = "OrderNo", Title = "Order No" },
                new ExportColumnSettings { Field = "Date", Title = "Date" },
                new ExportColumnSettings { Field = "Total", Title = "Total" }
            };
        }

        [HttpPost]
        public FileStreamResult ExportServer(IList<ExportColumnSettings> columnSettings, string format, string title, string filter, int[] selectedIds)
        {
            var data = new List<OrderModel>
                    {
                        new OrderModel
                        {
                            OrderID = 1,
                            OrderNo = "SO-N1508",
                            Date = new DateTime(2024, 1, 27),
                            Total = 110.08m

                        },
                        new OrderModel
                        {
                            OrderID = 2,
                            OrderNo = "SO-N1509",
                            Date = new DateTime(2024, 1, 27),
                            Total = 89m

                        },
                        new OrderModel
                        {
                            OrderID = 3,
                            OrderNo = "SO-N1560",
                            Date = new DateTime(2025, 2, 26),
                            Total = 56.99m

                        },
                        new OrderModel
                        {
                            OrderID = 4,
                            OrderNo = "SO-N1561",
                            Date = new DateTime(2025, 2, 26),
                            Total = 89m

                        },
                        new OrderModel
                        {
                            OrderID = 5,
                            OrderNo = "SO-N1562",
                            Date = new DateTime(2025, 2, 26),
                            Total = 165.99m

                        }
                    }.AsQueryable();

            // The string is parsed as a Dynamic LINQ predicate over OrderModel under the
            // restricted config; a null or empty filter keeps every order.
            if (!string.IsNullOrEmpty(filter))
            {
                data = data.Where(FilterParsingConfig, filter);
            }

            // Chosen IDs narrow the already filtered rows, so an order must pass both; with no IDs
            // everything that passed the filter is exported. For example, filter Total > 80 keeps
            // orders 1, 2, 4 and 5, and selectedIds [1, 3] then leaves only order 1.
            if (selectedIds.Length > 0)
            {
                data = data.Where(c => selectedIds.Contains(c.OrderID));
            }

            // The query is handed over unevaluated, with the column settings copied into a list.
            return new ExportToFileService().ExportData(format, title, columnSettings.ToList(), data);
        }
    }
}
