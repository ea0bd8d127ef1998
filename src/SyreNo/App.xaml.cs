using System.Windows;

namespace SyreNo
{
    /// <summary>
    /// Empty application class; all behaviour lives in the windows.
    /// </summary>
    public partial class App : Application
    {
    }

}
