namespace Application
{
    /// <summary>
    /// Interaction logic for App.xaml: the start opens FrmManager.
    /// </summary>
    public partial class App : System.Windows.Application
    {
    }
}
