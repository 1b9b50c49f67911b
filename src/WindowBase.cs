using System.Windows;

namespace MineVia
{
    /// <summary>
    /// Base class of this project's windows.
    /// </summary>
    public class WindowBase : Window
    {
    }
}
