/*
 * Sets up MVC with JSON property names left as declared, copies the Kendo license key into
 * AppSettings, and serves default controller routes.
 */
using API;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllersWithViews().AddJsonOptions(o => o.JsonSerializerOptions.PropertyNamingPolicy = null);
AppSettings.KendoLicenseKey = builder.Configuration["KendoLicenseKey"];

var app = builder.Build();
if (!app.Environment.IsDevelopment())
{
    app.UseExceptionHandler("/Home/Error");
}
app.MapDefaultControllerRoute();
app.Run();
