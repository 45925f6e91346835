using System.Windows.Controls;

namespace IxleLix
{
    /// <summary>
    /// Interaction logic for DatabaseStatus.xaml
    /// </summary>
    public partial class DatabaseStatus : UserControl
    {
        /// <summary>
        /// Loads only the layout; no icon source is set here.
        /// </summary>
        public DatabaseStatus()
        {
            InitializeComponent();
        }
    }
}
