/*
 * Shows the power of recent hits for each sensor, live. The constructor attaches the window to
 * every SerialConnection. Update filters each frame on the receiver's thread and queues the sensor
 * and power to the UI thread. Mostrar keeps each sensor's last ten powers, newest first, and
 * colors each one against the current level. OnClosed detaches the window from the receivers
 * again. Only the four devices in _sensores are shown, and frames from any other device are
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using CrossCutting.Patterns.ObserverPattern;
using CrossCutting.Settings;
using CrossCutting.Settings.Labels.Interfaces;
using Domain.Enums;

namespace Application.View
{
    /// <summary>
    /// The power of each sensor's latest hits, live from the receivers, beside the bout's body and
    /// head levels; a hit at or above its level is shown in green.
    /// </summary>
    public partial class FrmPotencia : Window, IObserver
    {
        /// <summary>
        /// How many powers each sensor's line keeps; the oldest falls off the end.
        /// </summary>
        private const int GolpesMostrados = 10;

        /// <summary>
        /// For each sensor: its TextBlock, whether it is judged against HeadLevel instead of
        /// BodyLevel, and its power history with the newest at index 0. It is changed only inside
        /// Mostrar, on the UI thread.
        /// </summary>
        private readonly Dictionary<DeviceEnum, (TextBlock Golpes, bool Cabeca, List<int> Potencias)> _sensores;

        public FrmPotencia()
        {
            InitializeComponent();

            ILabelsPotencia labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsPotencia;
            Title = labels.Titulo;
            lblTitulo.Text = labels.Titulo;
            lblSensor.Text = labels.Sensor;
            lblNivel.Text = labels.Nivel;
            lblUltimosGolpes.Text = labels.UltimosGolpes;
            lblCorpoAzul.Text = labels.CorpoAzul;
            lblCorpoVermelho.Text = labels.CorpoVermelho;
            lblCabecaAzul.Text = labels.CabecaAzul;
            lblCabecaVermelha.Text = labels.CabecaVermelha;
            bttnFechar.Content = labels.Fechar;

            // The level boxes show the values at the moment the window opens. Mostrar reads the
            // levels again for every hit, so the colors follow later changes even though these
            // boxes do not.
            int nivelCorpo = GlobalRules.GetInstance().GeneralConfiguration.BodyLevel;
            int nivelCabeca = GlobalRules.GetInstance().GeneralConfiguration.HeadLevel;
            txtNivelCorpoAzul.Text = txtNivelCorpoVermelho.Text = nivelCorpo.ToString();
            txtNivelCabecaAzul.Text = txtNivelCabecaVermelha.Text = nivelCabeca.ToString();

            _sensores = new()
            {
                [DeviceEnum.BlueBody] = (txtGolpesCorpoAzul, false, []),
                [DeviceEnum.RedBody] = (txtGolpesCorpoVermelho, false, []),
                [DeviceEnum.BlueHead] = (txtGolpesCabecaAzul, true, []),
                [DeviceEnum.RedHead] = (txtGolpesCabecaVermelha, true, []),
            };

            // Attaches to each receiver listed at this moment. OnClosed detaches from the list as
            // it is at closing time.
            foreach (SerialConnection receptor in SerialConnection.GetAllInstance())
                receptor.Attach(this);
        }

        /// <summary>Called on a receiver's thread; heartbeats (no technique) and connection changes (null) are skipped.</summary>
        public void Update(FrameRecept? frameRecept)
        {
            // The ContainsKey check also keeps the dictionary lookup in Mostrar from throwing for
            // a device outside the four sensors.
            if (frameRecept is null || frameRecept.Hit == 0 || !_sensores.ContainsKey(frameRecept.Device))
                return;

            // The device and power are read here, on the receiver's thread. Only these two values
            // reach the UI thread, where the TextBlock has to be changed.
            DeviceEnum sensor = frameRecept.Device;
            int potencia = frameRecept.Power;
            Dispatcher.BeginInvoke(() => Mostrar(sensor, potencia));
        }

        private void Mostrar(DeviceEnum sensor, int potencia)
        {
            (TextBlock golpes, bool cabeca, List<int> potencias) = _sensores[sensor];
            // Inserts at the front and trims at index 10. With ten powers stored, an eleventh hit
            // goes first and the oldest is removed.
            potencias.Insert(0, potencia);
            if (potencias.Count > GolpesMostrados)
                potencias.RemoveAt(GolpesMostrados);

            int nivel = cabeca
                ? GlobalRules.GetInstance().GeneralConfiguration.HeadLevel
                : GlobalRules.GetInstance().GeneralConfiguration.BodyLevel;
            golpes.Inlines.Clear();
            foreach (int p in potencias)
                golpes.Inlines.Add(new Run($"{p}   ") { Foreground = p >= nivel ? Brushes.LimeGreen : Brushes.Gray });
        }

        protected override void OnClosed(EventArgs e)
        {
            foreach (SerialConnection receptor in SerialConnection.GetAllInstance())
                receptor.Detach(this);
            base.OnClosed(e);
        }

        private void BttnFechar_Click(object sender, RoutedEventArgs e) => Close();
    }
}
