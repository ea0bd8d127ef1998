using System.Windows;

namespace Ashita_Login
{
    /// <summary>
    /// Empty application class; all behaviour lives in the windows.
    /// </summary>
    public class App : Application
    {
    }

}
