// Stand-in for the Kendo menu wrapper: renders nested lists that the browser library turns into its menu.
using System.Text.Encodings.Web;
using Kendo.Mvc.UI.Fluent;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Kendo.Mvc.UI
{
    public enum MenuDirection { Default, Right }

    public static class HtmlHelperExtensions
    {
        public static WidgetFactory Kendo(this IHtmlHelper html) => new WidgetFactory(html.ViewContext);
    }

    public class WidgetFactory(ViewContext context)
    {
        public MenuBuilder Menu() =>
            new MenuBuilder(context.HttpContext.RequestServices.GetRequiredService<IUrlHelperFactory>().GetUrlHelper(context));
    }
}

namespace Kendo.Mvc.UI.Fluent
{
    /// <summary>
    /// One menu item; as the factory that Items hands on, Add appends a child to it.
    /// </summary>
    public class MenuItemBuilder(IUrlHelper url)
    {
        private readonly List<MenuItemBuilder> items = new List<MenuItemBuilder>();
        private string text, href, sprite;

        public MenuItemBuilder Add() { var item = new MenuItemBuilder(url); items.Add(item); return item; }
        public MenuItemBuilder Items(Action<MenuItemBuilder> add) { add(this); return this; }
        public MenuItemBuilder Text(string value) { text = value; return this; }
        public MenuItemBuilder Url(string value) { href = value; return this; }
        public MenuItemBuilder Action(string action, string controller) => Url(url.Action(action, controller));
        public MenuItemBuilder Sprite(string value) { sprite = value; return this; }

        protected string List(HtmlEncoder encoder, string attributes = "") => $"<ul{attributes}>" + string.Concat(items.Select(item => "<li>"
            + (item.href == null ? "" : $"<a href=\"{encoder.Encode(item.href)}\">")
            + (item.sprite == null ? "" : $"<span class=\"k-sprite {encoder.Encode(item.sprite)}\"></span>")
            + encoder.Encode(item.text) + (item.href == null ? "" : "</a>")
            + (item.items.Count > 0 ? item.List(encoder) : "") + "</li>")) + "</ul>";
    }

    public class MenuBuilder(IUrlHelper url) : MenuItemBuilder(url), IHtmlContent
    {
        private string name;
        private MenuDirection direction;

        public MenuBuilder Name(string value) { name = value; return this; }
        public MenuBuilder Direction(MenuDirection value) { direction = value; return this; }

        public void WriteTo(TextWriter writer, HtmlEncoder encoder)
        {
            writer.Write(List(encoder, $" id=\"{name}\"") + $"<script>$(function(){{$(\"#{name}\").kendoMenu({{direction:\"{direction.ToString().ToLower()}\"}});}});</script>");
        }
    }
}
