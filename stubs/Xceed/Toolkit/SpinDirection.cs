// Stand-in for Xceed.Wpf.Toolkit (not served by the registry): the direction of a spin.
namespace Xceed.Wpf.Toolkit
{
    public enum SpinDirection
    {
        Increase,
        Decrease
    }
}
