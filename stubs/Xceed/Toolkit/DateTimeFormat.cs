// Stand-in for Xceed.Wpf.Toolkit (not served by the registry): how a DateTimePicker writes its value.
namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat
    {
        FullDateTime,
        Custom
    }
}
