using System.Windows;

namespace privoto
{
    public partial class App : Application
    {
    }
}
