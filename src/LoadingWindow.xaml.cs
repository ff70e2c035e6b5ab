using System.Windows;

namespace Nexo_Import_Kontrahentow_XLS
{
    /// <summary>
    /// A small window shown while nexo is being started.
    /// </summary>
    public partial class LoadingWindow : Window
    {
        public LoadingWindow()
        {
            InitializeComponent();
        }
    }
}
