/*
 * Code-behind for a resource dictionary; its constructor does no setup.
 */
using System.Windows;

public partial class CalendarControl : ResourceDictionary
{

    public CalendarControl()
    {
    }
}
