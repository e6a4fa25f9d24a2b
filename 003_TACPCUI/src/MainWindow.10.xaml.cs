using System.Windows.Controls;
using DataTACLib;

namespace TAC_PC_UI {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow {
        /// <summary>
        /// Shared by every MainWindow instance; caps parameter lines at 5 and information lines at
        /// 6.
        /// </summary>
        private static short m_nQMaxParToShow = 5;
        private static short m_nQMaxInfoToShow = 6;
    }
}
