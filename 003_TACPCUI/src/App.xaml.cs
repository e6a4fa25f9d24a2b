using System.Windows;

namespace TAC_PC_UI
{
    public partial class App : Application
    {
    }
}
