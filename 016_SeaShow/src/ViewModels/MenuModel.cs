/*
 * Pairs a display title with two untyped objects, a main content and a menu, which are stored as
 * given in settable properties.
 */
namespace Calsatra.SeaShow.GUI.ViewModels
{
    public class MainItem
    {
        public MainItem(string title, object main, object menu)
        {
            Title = title;
            Main = main;
            Menu = menu;
        }

        public string Title { get; set; }
        public object Menu { get; set; }
        public object Main { get; set; }
    }
}
