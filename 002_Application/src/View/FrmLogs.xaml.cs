using System;
using System.IO;
using System.Windows;
using Application.Services.Audio;
using CrossCutting.Settings;
using CrossCutting.Settings.Labels.Interfaces;

namespace Application.View
{
    /// <summary>The program's log (RegistroDeAudio's file), newest entry last and scrolled into view.</summary>
    public partial class FrmLogs : Window
    {
        public FrmLogs()
        {
            InitializeComponent();

            ILabelsLogs labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsLogs;
            Title = labels.Titulo;
            bttnFechar.Content = labels.Fechar;

            string texto = "";
            try
            {
                // Shared read: the log may be written while it is open here.
                using FileStream arquivo = new(RegistroDeAudio.Caminho, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                texto = new StreamReader(arquivo).ReadToEnd();
            }
            catch (IOException)
            {
                // No log file yet.
            }

            txtLog.Text = string.IsNullOrWhiteSpace(texto) ? labels.SemRegistros : texto;
            Loaded += (_, _) => txtLog.ScrollToEnd();
        }

        private void BttnFechar_Click(object sender, RoutedEventArgs e) => Close();
    }
}
