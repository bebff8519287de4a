/*
 * Names three kinds of monitor DPI with the fixed values 0, 1 and 2.
 */
namespace Dimmer
{
    public enum MonitorDpiType
    {
        Effective = 0,
        Angular = 1,
        Raw = 2
    }
}
