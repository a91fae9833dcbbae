using System.Threading.Tasks;
using System.Windows;

namespace eFaturaWPF
{
    /// <summary>
    /// Shows the progress of Controlador.Start, which runs off the UI thread; the window closes
    /// when Start returns without ending the process.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Controlador controlador = new Controlador();
            DataContext = controlador.eFatura;
            Task.Run(() =>
            {
                controlador.Start();
                Dispatcher.Invoke(() => Close());
            });
        }
    }
}
