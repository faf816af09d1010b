/*
 * Settings window that edits the serial sensor connections, the scoring rules, the language, the
 * results-service integration and the arcade joystick mapping, then saves them to the database.
 * The constructor fills the controls from the shared GlobalRules, SerialConnection and ServicoWt
 * singletons. It then starts a receiver scan that runs on while the window is open. The window
 * observes the selected SerialConnection and the service's status event, and it creates one
 * capture engine per judge on demand; OnClosed releases all three. Rule and language edits change
 * the GlobalRules singleton in memory at once, but they reach the database only through the save
 * buttons.
 */
using CrossCutting.Settings;
using CrossCutting.Settings.Labels.Interfaces;
using CrossCutting.Patterns.ObserverPattern;
using System.Windows.Controls;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Button = Domain.Entities.Button;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using Data;
using Domain.Enums;

namespace Application.Views
{
    public partial class FrmSettings : Window, IObserver
    {
        /// <summary>
        /// Full-colour images kept so that turning a sensor switch back on restores the colour
        /// instead of reusing the grayscale copy.
        /// </summary>
        private BitmapSource _blueBodyImage, _redBodyImage;
        private BitmapSource _blueHeadImage, _redHeadImage;
        private bool _blueBodyIsConnected, _redBodyIsConnected;
        private bool _blueHeadIsConnected, _redHeadIsConnected;
        /// <summary>
        /// Index of the sensor picked in cbxSensor; the same number is passed to
        /// SerialConnection.GetInstance, so it ranges 0 to 4 like the five combo entries.
        /// </summary>
        private Int32 _connection;

        private List<Border> ButtonPanels;
        private Dictionary<Border, Button> DictonaryButtons;
        private Border PanelSelected;
        /// <summary>
        /// Set when the window closes; the scan checks it after its await so it does not touch
        /// controls of a closed window.
        /// </summary>
        private bool _telaFechada;

        // Varredura de receptores. O token é cancelado quando a tela é fechada.
        private readonly System.Threading.CancellationTokenSource
            _cancelamentoDaVarredura = new System.Threading.CancellationTokenSource();

        // Captura de botões do controle de arcade: um engine por juiz, criados
        // sob demanda e parados ao fechar a tela.
        private readonly Dictionary<int, Joysticks.ControllerEngine> _enginesCaptura =
            new Dictionary<int, Joysticks.ControllerEngine>();

        /// <summary>
        /// Maps each joystick Button entity to the TextBlock that shows its captured value, so a
        /// capture or a clear can refresh just that row.
        /// </summary>
        private readonly Dictionary<Button, TextBlock> _labelsPorBotao =
            new Dictionary<Button, TextBlock>();

        /// <summary>
        /// Slot waiting for the next joystick press; null when no capture is pending. It is read
        /// from the input thread and written on the UI thread.
        /// </summary>
        private Button? _slotEmCaptura;

        public FrmSettings()
        {
            // InitializeComponent must run first because every later step reads or writes the
            // named controls.
            InitializeComponent();
            // Fills the port list before the scan, because the scan decides whether to run by
            // counting the entries in cbxPort.
            InitializeNetworkSettings();
            // Also builds the joystick rows, through MontarSlotsJoystick.
            InitializeRules();
            InitializeOvr();
            // Runs after the network setup so the connection status it writes reflects the sensor
            // selected there.
            ConfiguraLabels();
            // Not awaited: the constructor returns at the first await inside the scan, and the
            // rest of the scan resumes on the UI thread.
            ProcurarReceptoresAutomaticamente();
        }

        /// <summary>
        /// Scans once for receivers across all serial ports, locking the connection controls while
        /// it runs. Afterwards it writes a summary count and refreshes the port list and the status
        /// of the visible sensor. The cancellation source is disposed at the end, so each window
        /// instance scans only once.
        /// </summary>
        private async Task ProcurarReceptoresAutomaticamente()
        {
            // Labels are read at the start and reused after the await, so the messages follow the
            // language that was active when the scan began.
            ILabelsSettings labels = CrossCutting.Settings.Language.GetInstance(
                GlobalRules.GetInstance().Language).GetLabelsSettings;

            // Nada a varrer quando o PC não tem porta serial alguma.
            bool possuiPortaSerial = cbxPort.Items.Cast<string>().Any(x => x != "AUTO");
            // "AUTO" is always the first entry, so a list holding only that entry means the
            // machine reports no serial port.
            if (!possuiPortaSerial)
            {
                txtResumoVarredura.Text = labels.NoSerialPortFound;
                // Disposed here as well, since the early return skips the finally block below.
                DescartarCancelamentoDaVarredura();
                return;
            }

            AplicarEstadoDeVarredura(true, labels);

            // Starts empty so that a cancelled or failed scan falls through to the "no receiver
            // found" message.
            IReadOnlyList<AtribuicaoDeReceptor> atribuicoes = new List<AtribuicaoDeReceptor>();
            try
            {
                // The token is cancelled in Window_Closed, so closing the window ends the scan
                // through the catch block below.
                atribuicoes = await SerialConnection.ConectarTodosAsync(
                    _cancelamentoDaVarredura.Token);
            }
            catch (Exception)
            {
                // Cancelado quando a tela foi fechada — nada a exibir.
            }
            finally
            {
                // After disposal, Cancel in Window_Closed throws ObjectDisposedException, which
                // that handler catches.
                DescartarCancelamentoDaVarredura();
            }

            // Only this early exit avoids writing to controls after the window closes, whether the
            // scan finished or was cancelled.
            if (_telaFechada)
                return;

            // Unlocks the controls; the status refresh at the end may disable bttnConnect again if
            // the sensor is already connected.
            AplicarEstadoDeVarredura(false, labels);

            // Example: three assignments give string.Format(labels.ReceiversFound, 3), while zero
            // and one use the fixed texts.
            txtResumoVarredura.Text = atribuicoes.Count switch
            {
                0 => labels.NoReceiverFound,
                1 => labels.ReceiverFound,
                _ => string.Format(labels.ReceiversFound, atribuicoes.Count)
            };

            // A porta do receptor aparece depois da varredura inicial;
            // renova a lista e a seleção do sensor visível.
            AtualizarPortasDisponiveis();
            // The scan may have connected the selected sensor, so the port combo and the status
            // panel are synced again.
            AtualizarStatusDoSensorSelecionado();
        }

        /// <summary>
        /// Swallows any exception from Dispose so that a failure here does not surface from the
        /// scan.
        /// </summary>
        private void DescartarCancelamentoDaVarredura()
        {
            try
            {
                _cancelamentoDaVarredura.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Locks or unlocks the connect button and both combos together, so no manual connect or
        /// sensor switch can start during a scan. On false it leaves the summary text to the
        /// caller.
        /// </summary>
        private void AplicarEstadoDeVarredura(bool emAndamento, ILabelsSettings labels)
        {
            bttnConnect.IsEnabled = !emAndamento;
            bttnConnect.Content = emAndamento ? labels.Checking : labels.Connect;
            cbxPort.IsEnabled = !emAndamento;
            cbxSensor.IsEnabled = !emAndamento;

            if (emAndamento)
                txtResumoVarredura.Text = labels.SearchingReceivers;
        }

        /// <summary>
        /// Shows the selected sensor's real state: when connected it also selects its port, for
        /// example "COM3", in cbxPort.
        /// </summary>
        private void AtualizarStatusDoSensorSelecionado()
        {
            var sensor = SerialConnection.GetInstance(_connection);
            if (sensor.IsConnected)
            {
                cbxPort.SelectedItem = $"COM{sensor.Port}";
                UpdateConnectionStatus(true, sensor.Port);
            }
            else
            {
                UpdateConnectionStatus(false, 0);
            }
        }

        /// <summary>
        /// Marks the window closed before cancelling, so that the resumed scan sees the flag when
        /// its await completes.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            _telaFechada = true;
            try
            {
                // Throws ObjectDisposedException once the scan has already disposed the source;
                // the empty catch absorbs it.
                _cancelamentoDaVarredura.Cancel();
            }
            catch (Exception)
            {
            }
        }

        public void ConfiguraLabels()
        {
            ILabelsSettings labels;
            labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsSettings;

            lblSerialConnection.Text = labels.SerialConnection;
            lblSensor.Text = labels.Sensor + ":";
            lblComPort.Text = labels.ComPort + ":";
            bttnConnect.Content = labels.Connect;
            lblConnectionStatus.Text = labels.ConnectionStatus;
            lblSensorStatus.Text = labels.SensorStatus + ":";
            lblSensors.Text = labels.Sensors;
            swEnableBody.Content = labels.BodySensors.ToUpper();
            swEnableHead.Content = labels.HeadSensors.ToUpper();
            lblBodyPoints.Text = labels.BodyPoints;
            lblBodyTechPoints.Text = labels.BodyTechPoints;
            lblHeadPoints.Text = labels.HeadPoints;
            lblHeadTechPoints.Text = labels.HeadTechPoints;
            lblPunchPoints.Text = labels.PunchPoints;
            lblJudgeCount.Text = labels.JudgeCount;
            chkOldVersion.Content = labels.OldVersion;
            bttnSalvar.Content = labels.Save;
            bttnClose.Content = labels.Close;
            // The combo holds KeyValuePair items: it displays Value, the translated name, and
            // SelectedValue yields Key, the LanguageEnum. Save and the language handler rely on
            // that key.
            Dictionary<LanguageEnum, string> languages = new()
            {
                { LanguageEnum.Portuguese, labels.Portuguese },
                { LanguageEnum.Spanish, labels.Spanish },
                { LanguageEnum.English, labels.English }
            };
            cbxLanguage.ItemsSource = languages;
            cbxLanguage.DisplayMemberPath = "Value";
            cbxLanguage.SelectedValuePath = "Key";
            // Replacing ItemsSource clears the selection, so the current language is selected
            // again here.
            cbxLanguage.SelectedValue = GlobalRules.GetInstance().Language;
            if (SerialConnection.GetInstance(_connection).IsConnected)
            {
                UpdateConnectionStatus(true, SerialConnection.GetInstance(_connection).Port);
            }
            else
            {
                UpdateConnectionStatus(false, 0);
            }
        }
        /// <summary>
        /// Sets up the sensor and port combos, the equipment images and the body and head switches
        /// for the selected sensor. It then subscribes this window as an observer of that sensor.
        /// </summary>
        public void InitializeNetworkSettings()
        {
            // Entries read "Sensor 1" to "Sensor 5"; a zero-based SelectedIndex maps to the
            // instance index, so "Sensor 1" is GetInstance(0).
            cbxSensor.ItemsSource = Enumerable.Range(1, 5).Select(x => $"Sensor {x}").ToList();
            cbxSensor.SelectedIndex = _connection;
            AtualizarPortasDisponiveis();

            // Loads the images before the switch updates below, which pick colour or grayscale
            // from the cached fields.
            LoadEquipmentImages();

            _blueBodyIsConnected = false;
            _redBodyIsConnected = false;
            _blueHeadIsConnected = false;
            _redHeadIsConnected = false;

            SerialConnection sensor = SerialConnection.GetInstance(_connection);
            swEnableHead.IsChecked = sensor.HeadEnabled;
            swEnableBody.IsChecked = sensor.BodyEnabled;
            // Updates the pictures directly, because setting IsChecked before the handlers are
            // wired may not raise them.
            UpdateEnableBody();
            UpdateEnableHead();

            AtualizarStatusDoSensorSelecionado();
            // Attach makes the sensor call Update on changes; the matching Detach is in OnClosed
            // and in the sensor switch handler.
            SerialConnection.GetInstance(_connection).Attach(this);
        }

        // Preserva a seleção do usuário quando ela continua disponível.
        private void AtualizarPortasDisponiveis()
        {
            // Remembered before ItemsSource is replaced, because the replacement drops the current
            // selection.
            string? selecionado = cbxPort.SelectedItem?.ToString();

            var portas = new List<string> { "AUTO" };
            // Example: ports 3 and 4 give the list AUTO, COM3, COM4. If "COM4" was selected it
            // stays selected; if COM4 disappears the selection falls back to AUTO.
            portas.AddRange(SerialConnection.ObterPortasDisponiveis().Select(x => $"COM{x}"));

            cbxPort.ItemsSource = portas;
            cbxPort.SelectedItem = selecionado != null && portas.Contains(selecionado)
                ? selecionado
                : "AUTO";
        }

        /// <summary>
        /// Paints the status indicator green or red and writes the port text. bttnConnect is
        /// enabled only while disconnected, because a connected sensor has nothing more to connect.
        /// </summary>
        private void UpdateConnectionStatus(bool isConnected, int port)
        {
            ILabelsSettings labels = CrossCutting.Settings.Language.GetInstance(
                    GlobalRules.GetInstance().Language).GetLabelsSettings;

            if (isConnected)
            {
                statusIndicator.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4CAF50"));
                txtStatus.Text = labels.Connected;
                txtPortStatus.Text = $"{labels.Port}: COM{port}";
                bttnConnect.Content = labels.Connect;
                bttnConnect.IsEnabled = false;
            }
            else
            {
                statusIndicator.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F44336"));
                txtStatus.Text = labels.Disconnected;
                txtPortStatus.Text = labels.Port + ": -";
                bttnConnect.Content = labels.Connect;
                bttnConnect.IsEnabled = true;
            }
        }


        /// <summary>
        /// Connects the selected sensor, either on the chosen port or by searching when AUTO is
        /// selected. Nothing happens when the sensor is already connected.
        /// </summary>
        private async void BttnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (!SerialConnection.GetInstance(_connection).IsConnected)
            {
                ILabelsSettings labels;

                labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsSettings;

                // Refreshes the ports first so a port plugged in after the window opened can be
                // chosen or found.
                AtualizarPortasDisponiveis();
                // Null means AUTO, and lets Connect search; an entry such as "COM7" becomes 7
                // after "COM" is removed and the rest is parsed.
                int? com = null;
                if (cbxPort.SelectedItem != null)
                {
                    string portaSelecionada = cbxPort.SelectedItem.ToString();
                    if (portaSelecionada != "AUTO" &&
                        int.TryParse(portaSelecionada.Replace("COM", ""), out int portaHard))
                    {
                        com = portaHard;
                    }
                }

                // The button is re-enabled only through UpdateConnectionStatus below, and only
                // when the connection failed.
                bttnConnect.IsEnabled = false;
                bttnConnect.Content = labels.Checking;
                cbxPort.IsEnabled = false;
                cbxSensor.IsEnabled = false;

                // A busca da porta pode ser longa; roda fora da UI para não
                // congelar o app.
                int portConnected = -1;
                try
                {
                    // The result is the connected port number; a value of zero or less, or an
                    // exception, counts as a failure.
                    portConnected = await Task.Run(() =>
                        SerialConnection.GetInstance(_connection).Connect(com));
                }
                catch (Exception)
                {
                }

                if (portConnected > 0)
                {
                    // Refreshed again so the port just opened is in the list before it is
                    // selected.
                    AtualizarPortasDisponiveis();
                    cbxPort.SelectedItem = $"COM{portConnected}";
                    UpdateConnectionStatus(true, portConnected);
                }
                else
                {
                    UpdateConnectionStatus(false, 0);
                }

                // The combos are unlocked on success and on failure alike.
                cbxPort.IsEnabled = true;
                cbxSensor.IsEnabled = true;
            }
        }


        /// <summary>
        /// Moves the observer from the old sensor to the new one, then loads the new sensor's
        /// switches and status.
        /// </summary>
        private void CbxSensor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A negative index means no selection, for example while the items are replaced; such
            // a change is ignored.
            if (cbxSensor.SelectedIndex >= 0)
            {
                // Detach must use the old _connection, so it runs before the index is overwritten.
                SerialConnection.GetInstance(_connection).Detach(this);
                _connection = cbxSensor.SelectedIndex;
                var sensor = SerialConnection.GetInstance(_connection);
                sensor.Attach(this);
                swEnableHead.IsChecked = sensor.HeadEnabled;
                swEnableBody.IsChecked = sensor.BodyEnabled;
                AtualizarStatusDoSensorSelecionado();
                // Update ignores its argument; it is called here to repaint the status and the
                // five indicators at once.
                Update(null);
            }
        }

        private void SwEnableBody_Changed(object sender, RoutedEventArgs e)
        {
            // Checked events can fire during InitializeComponent before both switch fields are
            // assigned; the null check stops the handler then.
            if (swEnableBody == null)
                return;

            UpdateEnableBody();
            // Stores the switch on the selected sensor; an indeterminate IsChecked counts as off.
            SerialConnection.GetInstance(_connection).SetBodyEnabled(swEnableBody.IsChecked.GetValueOrDefault());
        }

        private void SwEnableHead_Changed(object sender, RoutedEventArgs e)
        {
            if (swEnableHead == null)
                return;

            UpdateEnableHead();
            SerialConnection.GetInstance(_connection).SetHeadEnabled(swEnableHead.IsChecked.GetValueOrDefault());
        }

        /// <summary>
        /// Shows the body pictures in colour when the body switch is on, and in grayscale when it
        /// is off.
        /// </summary>
        private void UpdateEnableBody()
        {
            if (swEnableBody.IsChecked.GetValueOrDefault())
            {
                picBlueBody.Source = _blueBodyImage;
                picRedBody.Source = _redBodyImage;
            }
            else
            {
                picBlueBody.Source = ConvertToGrayscale(_blueBodyImage);
                picRedBody.Source = ConvertToGrayscale(_redBodyImage);
            }
        }

        /// <summary>
        /// Does the same for the head pictures, using the head switch.
        /// </summary>
        private void UpdateEnableHead()
        {
            if (swEnableHead.IsChecked.GetValueOrDefault())
            {
                picBlueHead.Source = _blueHeadImage;
                picRedHead.Source = _redHeadImage;
            }
            else
            {
                picBlueHead.Source = ConvertToGrayscale(_blueHeadImage);
                picRedHead.Source = ConvertToGrayscale(_redHeadImage);
            }
        }

        /// <summary>
        /// Observer callback from the sensor, which can arrive off the UI thread. Dispatcher.Invoke
        /// runs the refresh on the UI thread and waits for it to finish. The frame itself is not
        /// read.
        /// </summary>
        public void Update(FrameRecept frameRecept)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (SerialConnection.GetInstance(_connection).IsConnected)
                    {
                        UpdateConnectionStatus(true, SerialConnection.GetInstance(_connection).Port);
                    }
                    else
                    {
                        UpdateConnectionStatus(false, 0);
                    }

                    // Repaints all five indicators, not just the selected one, because any sensor
                    // may have changed.
                    UpdateSensorIndicators();
                });
            }
            catch
            {
                // Dispatcher indisponível durante o fechamento da janela.
            }
        }

        /// <summary>
        /// Colours the five sensor badges from instances 0 to 4, which match the entries "Sensor 1"
        /// to "Sensor 5" in cbxSensor.
        /// </summary>
        private void UpdateSensorIndicators()
        {
            // Atualizar cor de fundo do Border ao invés de IsEnabled
            var greenBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4CAF50"));
            var grayBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Gray"));

            sensor1.Background = SerialConnection.GetInstance(0).IsConnected ? greenBrush : grayBrush;
            sensor2.Background = SerialConnection.GetInstance(1).IsConnected ? greenBrush : grayBrush;
            sensor3.Background = SerialConnection.GetInstance(2).IsConnected ? greenBrush : grayBrush;
            sensor4.Background = SerialConnection.GetInstance(3).IsConnected ? greenBrush : grayBrush;
            sensor5.Background = SerialConnection.GetInstance(4).IsConnected ? greenBrush : grayBrush;
        }

        /// <summary>
        /// Loads the four pictures from application resources and shows them in grayscale. The
        /// colour choice then follows the switches in InitializeNetworkSettings.
        /// </summary>
        private void LoadEquipmentImages()
        {
            try
            {
                // Carregar imagens
                _blueBodyImage = LoadImage("Resources/Sensors/blue_body.png");
                _redBodyImage = LoadImage("Resources/Sensors/red_body.png");
                _blueHeadImage = LoadImage("Resources/Sensors/blue_head.png");
                _redHeadImage = LoadImage("Resources/Sensors/red_head.png");

                // Definir imagens iniciais (desabilitadas/cinza)
                picBlueBody.Source = ConvertToGrayscale(_blueBodyImage);
                picRedBody.Source = ConvertToGrayscale(_redBodyImage);
                picBlueHead.Source = ConvertToGrayscale(_blueHeadImage);
                picRedHead.Source = ConvertToGrayscale(_redHeadImage);
            }
            catch (Exception)
            {
                // Manter imagens cinza se falhar
            }
        }

        /// <summary>
        /// Returns a grayscale copy with the same size, DPI, format and palette. A null source,
        /// such as an image that failed to load, returns null. The loop reads each 4-byte group as
        /// blue, green, red and alpha, and leaves alpha unchanged.
        /// </summary>
        private BitmapSource ConvertToGrayscale(BitmapSource source)
        {
            if (source == null)
                return null;

            // Bytes per row, rounded up to whole bytes; example: 3 pixels at 32 bits give (96 + 7)
            // / 8 = 12.
            int stride = (source.PixelWidth * source.Format.BitsPerPixel + 7) / 8;
            byte[] pixels = new byte[stride * source.PixelHeight];
            source.CopyPixels(pixels, stride, 0);

            for (int i = 0; i < pixels.Length; i += 4)
            {
                // Luma weights applied in blue-green-red order; example: B=200, G=100, R=50 gives
                // 22.8 + 58.7 + 14.95 = 96.45, which the byte cast truncates to 96.
                byte gray = (byte)(pixels[i] * 0.114 + pixels[i + 1] * 0.587 + pixels[i + 2] * 0.299);
                pixels[i] = gray;
                pixels[i + 1] = gray;
                pixels[i + 2] = gray;
            }

            return BitmapSource.Create(source.PixelWidth, source.PixelHeight, source.DpiX, source.DpiY,
                source.Format, source.Palette, pixels, stride);
        }


        private BitmapSource LoadImage(string path)
        {
            // Pack URI that points to a resource compiled into the application assembly.
            return new BitmapImage(new Uri($"pack://application:,,,/{path}"));
        }

        /// <summary>
        /// Fills the scoring combos with the strings "1" to "10" and the judge combo with "1" to
        /// "3", then selects the values stored in GlobalRules. It ends by building the joystick
        /// rows.
        /// </summary>
        public void InitializeRules()
        {
            var globalRules = GlobalRules.GetInstance();
            var items = Enumerable.Range(1, 10).Select(x => x.ToString()).ToList();
            cbxPunchPoints.ItemsSource = items;
            cbxBodyPoints.ItemsSource = items;
            cbxBodyTechPoints.ItemsSource = items;
            cbxHeadPoints.ItemsSource = items;
            cbxHeadTechPoints.ItemsSource = items;
            cbxJudgeCount.ItemsSource = Enumerable.Range(1, 3).Select(x => x.ToString()).ToList();
            // The items are strings, so each stored int is converted with ToString to match an
            // item.
            cbxPunchPoints.SelectedItem = globalRules.PunchPoints.ToString();
            cbxBodyPoints.SelectedItem = globalRules.BodyPoints.ToString();
            cbxBodyTechPoints.SelectedItem = globalRules.BodyTechPoints.ToString();
            cbxHeadPoints.SelectedItem = globalRules.HeadPoints.ToString();
            cbxHeadTechPoints.SelectedItem = globalRules.HeadTechPoints.ToString();
            // The stored judge count is normalized before it is matched against the "1" to "3"
            // items.
            cbxJudgeCount.SelectedItem = PontuacaoPadrao.NormalizarConfirmacaoDeJuizes(globalRules.JudgesCountToConfirm).ToString();
            chkOldVersion.IsChecked = globalRules.OldVersion;
            cbxLanguage.SelectedValue = GlobalRules.GetInstance().Language;
            MontarSlotsJoystick();
        }

        /// <summary>
        /// Copies the form into the GlobalRules singleton first, then writes it to the first
        /// GlobalRules row in the database. If the database write throws, the in-memory values stay
        /// changed and only the error is shown.
        /// </summary>
        private void BttnSalvar_Click(object? sender, RoutedEventArgs e)
        {
            var globalRules = GlobalRules.GetInstance();
            // Convert.ToInt32 parses the selected string item, for example "3" to 3.
            globalRules.PunchPoints = Convert.ToInt32(cbxPunchPoints.SelectedItem);
            globalRules.BodyPoints = Convert.ToInt32(cbxBodyPoints.SelectedItem);
            globalRules.BodyTechPoints = Convert.ToInt32(cbxBodyTechPoints.SelectedItem);
            globalRules.HeadPoints = Convert.ToInt32(cbxHeadPoints.SelectedItem);
            globalRules.HeadTechPoints = Convert.ToInt32(cbxHeadTechPoints.SelectedItem);
            globalRules.JudgesCountToConfirm = Convert.ToInt32(cbxJudgeCount.SelectedItem);
            globalRules.OldVersion = chkOldVersion.IsChecked.GetValueOrDefault();
            // SelectedValue is the LanguageEnum key; it is parsed back from its name text.
            GlobalRules.GetInstance().Language = (LanguageEnum)Enum.Parse(typeof(LanguageEnum), cbxLanguage.SelectedValue.ToString());
            // Relabels the window in the language just saved.
            ConfiguraLabels();

            // Salvar no banco de dados
            try
            {
                using BaseContext context = new BaseContext();
                // Only the first row is updated. When the table is empty nothing is written, yet
                // the success message is still shown.
                var rules = context.GlobalRules.FirstOrDefault();
                if (rules != null)
                {
                    // Converter Image para byte[] se necessário
                    if (GlobalRules.GetInstance().Logo != null)
                    {
                        using (var ms = new System.IO.MemoryStream())
                        {
                            // Saves the logo in its own format, taken from RawFormat, so the bytes
                            // keep the type of the chosen file.
                            GlobalRules.GetInstance().Logo.Save(ms, GlobalRules.GetInstance().Logo.RawFormat);
                            rules.Logo = ms.ToArray();
                        }
                    }

                    rules.Language = GlobalRules.GetInstance().Language;
                    rules.OldVersion = GlobalRules.GetInstance().OldVersion;
                    rules.HeadPoints = GlobalRules.GetInstance().HeadPoints;
                    rules.HeadTechPoints = GlobalRules.GetInstance().HeadTechPoints;
                    rules.BodyPoints = GlobalRules.GetInstance().BodyPoints;
                    rules.BodyTechPoints = GlobalRules.GetInstance().BodyTechPoints;
                    rules.PunchPoints = GlobalRules.GetInstance().PunchPoints;
                    rules.JudgesCountToConfirm = GlobalRules.GetInstance().JudgesCountToConfirm;
                    // The joystick mapping, edited in place by the capture rows, is saved as
                    // serialized text together with the rules.
                    rules.JoystickConfig = Domain.Settings.JoystickConfigSerializer.Serializar(
                        GlobalRules.GetInstance().JoystickConfiguration);
                }
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                // Returns so that the success message is not shown after an error.
                return;
            }

            MessageBox.Show(CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsSettings.SaveSuccessfully, "", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #region Aba Ovr — integração com o serviço de resultados

        /// <summary>
        /// Re-read on every access, so the texts of the integration tab follow language changes
        /// without being cached.
        /// </summary>
        private static ILabelsOvr LabelsOvr =>
            CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsOvr;

        /// <summary>
        /// Fills the integration tab from the service's current configuration and subscribes to its
        /// status changes; OnClosed removes the subscription.
        /// </summary>
        public void InitializeOvr()
        {
            Service.Wt.ConfiguracaoWt cfg = Service.Wt.ServicoWt.Instancia.Configuracao;
            // The new URL field starts empty; the current URL is shown only in masked form by
            // ConfigurarLabelsOvr.
            txtOvrNovaUrl.Text = string.Empty;
            // A court of zero means none is set, so the field is left blank.
            txtOvrQuadra.Text = cfg.Quadra > 0 ? cfg.Quadra.ToString() : string.Empty;
            // Also checked when no URL exists yet, so a first pairing or a first save turns the
            // integration on.
            chkOvrHabilitado.IsChecked = cfg.Habilitado || string.IsNullOrEmpty(cfg.Url);

            Service.Wt.ServicoWt.Instancia.SituacaoAlterada += AtualizarSituacaoOvr;
            ConfigurarLabelsOvr();
        }

        /// <summary>
        /// Writes every label of the integration tab, shows the current URL masked, or the "none"
        /// text when there is no URL, and repaints the status. Call it again after any
        /// configuration change.
        /// </summary>
        private void ConfigurarLabelsOvr()
        {
            ILabelsOvr labels = LabelsOvr;
            Service.Wt.ConfiguracaoWt cfg = Service.Wt.ServicoWt.Instancia.Configuracao;

            tabOvr.Header = labels.Aba;
            lblOvrTitulo.Text = labels.Titulo;
            // Bloco de pareamento no topo.
            lblOvrParearTitulo.Text = labels.ParearTitulo;
            lblOvrParearAjuda.Text = labels.ParearAjuda;
            lblOvrParearCodigo.Text = labels.ParearCodigo;
            bttnOvrParear.Content = labels.ParearBotao;
            lblOvrManual.Text = labels.ParearManual;
            lblOvrAjuda.Text = labels.Ajuda;
            lblOvrUrlAtual.Text = labels.UrlAtual;
            txtOvrUrlAtual.Text = string.IsNullOrEmpty(cfg.Url) ? labels.Nenhuma : cfg.UrlMascarada;
            lblOvrNovaUrl.Text = labels.NovaUrl;
            txtOvrNovaUrl.ToolTip = labels.NovaUrlDica;
            lblOvrQuadra.Text = labels.Quadra;
            chkOvrHabilitado.Content = labels.Habilitar;
            bttnOvrTestar.Content = labels.TestarConexao;
            bttnOvrSalvar.Content = labels.Salvar;
            bttnOvrReenviar.Content = labels.ReenviarRecusados;

            AtualizarSituacaoOvr(Service.Wt.ServicoWt.Instancia.Situacao);
        }

        /// <summary>Frase de situação da integração.</summary>
        public static string DescreverSituacao(Service.Wt.SituacaoWt situacao, ILabelsOvr labels)
        {
            // Picks the phrase for the state. For the connected state it inserts the last contact
            // time as HH:mm:ss, or "-" when there is none. Unknown states fall back to the waiting
            // text.
            string frase = situacao.Estado switch
            {
                Service.Wt.EstadoIntegracaoWt.Desabilitada =>
                    labels.EstadoDesabilitado,
                Service.Wt.EstadoIntegracaoWt.SemConfiguracao =>
                    labels.EstadoNaoConfigurado,
                Service.Wt.EstadoIntegracaoWt.Conectada =>
                    string.Format(labels.EstadoConectado,
                        situacao.UltimoContato?.ToString("HH:mm:ss") ?? "-"),
                Service.Wt.EstadoIntegracaoWt.SemConexao =>
                    labels.EstadoSemConexao,
                Service.Wt.EstadoIntegracaoWt.TokenInvalido =>
                    labels.EstadoTokenInvalido,
                _ => labels.EstadoAguardando
            };

            // Counts are appended only when positive; example: 3 pending and 0 refused adds the
            // pending phrase only.
            if (situacao.Pendentes > 0)
                frase += string.Format(labels.Pendentes, situacao.Pendentes);
            if (situacao.Recusados > 0)
                frase += string.Format(labels.Recusados, situacao.Recusados);

            return frase;
        }

        /// <summary>
        /// Paints the indicator, writes the status phrase and shows the resend button only while
        /// refused items exist. It is also the handler for SituacaoAlterada.
        /// </summary>
        private void AtualizarSituacaoOvr(Service.Wt.SituacaoWt situacao)
        {
            // O evento pode chegar de outra thread: marshala para a UI.
            Dispatcher.BeginInvoke(() =>
            {
                // Waiting and not configured share orange; any state not listed here shows red.
                string cor = situacao.Estado switch
                {
                    Service.Wt.EstadoIntegracaoWt.Conectada => "#4CAF50", // verde
                    Service.Wt.EstadoIntegracaoWt.SemConfiguracao => "#FF9800", // laranja
                    Service.Wt.EstadoIntegracaoWt.Aguardando => "#FF9800", // laranja
                    Service.Wt.EstadoIntegracaoWt.TokenInvalido => "#9C27B0", // roxo
                    Service.Wt.EstadoIntegracaoWt.Desabilitada => "#9E9E9E", // cinza
                    _ => "#F44336" // falha (vermelho)
                };
                ovrIndicador.Background = new SolidColorBrush(
                    (Color)ColorConverter.ConvertFromString(cor));

                txtOvrSituacao.Text = DescreverSituacao(situacao, LabelsOvr);
                bttnOvrReenviar.Visibility = situacao.Recusados > 0
                    ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        /// <summary>Lê e valida o formulário. Devolve false se algo inválido.</summary>
        private bool LerFormularioOvr(out Service.Wt.ConfiguracaoWt configuracao)
        {
            // Builds the configuration to save from the form. A typed URL wins over the current
            // one. The URL is validated only when the integration is enabled or a new URL was
            // typed, and the court only when it is enabled.
            ILabelsOvr labels = LabelsOvr;
            Service.Wt.ConfiguracaoWt atual = Service.Wt.ServicoWt.Instancia.Configuracao;

            // The typed URL is normalized first; a result of length zero means "keep the current
            // URL".
            string novaUrl = Service.Wt.ConfiguracaoWt.Normalizar(txtOvrNovaUrl.Text);
            string url = novaUrl.Length > 0 ? novaUrl : atual.Url;
            bool habilitado = chkOvrHabilitado.IsChecked.GetValueOrDefault();

            // The out value must be set on every path; when validation fails the caller gets the
            // unchanged configuration.
            configuracao = atual;

            if ((habilitado || novaUrl.Length > 0) &&
                !Service.Wt.ConfiguracaoWt.UrlValida(url))
            {
                MessageBox.Show(labels.UrlInvalida, labels.TituloMensagem,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // Example: integration disabled and court "abc" pass validation, and the court is
            // saved as 0.
            bool quadraPreenchida = int.TryParse(txtOvrQuadra.Text?.Trim(), out int quadra);
            if (habilitado &&
                (!quadraPreenchida || !Service.Wt.ConfiguracaoWt.QuadraValida(quadra)))
            {
                MessageBox.Show(labels.QuadraInvalida, labels.TituloMensagem,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            configuracao = new Service.Wt.ConfiguracaoWt
            {
                Url = url,
                Quadra = quadraPreenchida ? quadra : 0,
                Habilitado = habilitado
            };
            return true;
        }

        /// <summary>
        /// Saves the form's integration settings. It stops, without changes, on invalid input, on a
        /// refused URL change or on an error from the service.
        /// </summary>
        private void BttnOvrSalvar_Click(object sender, RoutedEventArgs e)
        {
            if (!LerFormularioOvr(out Service.Wt.ConfiguracaoWt configuracao))
                return;

            if (!ConfirmarTrocaDeUrl(configuracao))
                return;

            try
            {
                Service.Wt.ServicoWt.Instancia.AplicarConfiguracao(configuracao);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, LabelsOvr.TituloMensagem,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Clears the typed URL so the tab shows only the masked version of the URL just saved.
            txtOvrNovaUrl.Text = string.Empty;
            ConfigurarLabelsOvr();
            MessageBox.Show(LabelsOvr.Salvo, LabelsOvr.TituloMensagem,
                MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary><c>Enter</c> no campo do código dispara o pareamento.</summary>
        private void TxtOvrCodigoPareamento_KeyDown(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
            // Any key other than Enter passes through to the text box.
            if (e.Key != System.Windows.Input.Key.Enter)
                return;

            // Marks Enter as handled so the text box does nothing more with it.
            e.Handled = true;
            // Called directly, so the IsEnabled guard inside the handler is what blocks a second
            // pairing.
            BttnOvrParear_Click(bttnOvrParear, new RoutedEventArgs());
        }

        /// <summary>
        /// Sends the pairing code to the service. On failure it shows the reason and returns focus
        /// to the code field; on success it applies the result and tests the connection.
        /// </summary>
        private async void BttnOvrParear_Click(object sender, RoutedEventArgs e)
        {
            if (!bttnOvrParear.IsEnabled)
                return; // trava de duplo clique/Enter

            ILabelsOvr labels = LabelsOvr;
            // A null result means the code has the wrong format; nothing is sent then.
            string? codigo = Service.Wt.PareadorWt.NormalizarCodigo(txtOvrCodigoPareamento.Text);
            if (codigo == null)
            {
                // Validação local antes do envio.
                MessageBox.Show(labels.ParearCodigoFormato, labels.TituloMensagem,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                txtOvrCodigoPareamento.Focus();
                return;
            }

            // Disabled for the whole request; the finally block enables it again on every path,
            // including exceptions.
            bttnOvrParear.IsEnabled = false;
            txtOvrSituacao.Text = labels.Pareando;
            try
            {
                Service.Wt.ResultadoPareamentoWt resultado =
                    await Service.Wt.ServicoWt.Instancia.ParearAsync(codigo);

                if (!resultado.Sucesso)
                {
                    // Refreshed because a failed pairing can change the service status, for
                    // example to no connection.
                    AtualizarSituacaoOvr(Service.Wt.ServicoWt.Instancia.Situacao);
                    MessageBox.Show(DescreverFalhaDoPareamento(resultado, labels),
                        labels.TituloMensagem, MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtOvrCodigoPareamento.Focus();
                    return;
                }

                await AplicarPareamentoAsync(resultado, labels);
            }
            finally
            {
                bttnOvrParear.IsEnabled = true;
            }
        }

        /// <summary>
        /// Aplica a URL e a quadra recebidas no pareamento; a troca de URL com
        /// envios pendentes pede confirmação.
        /// </summary>
        private async Task AplicarPareamentoAsync(Service.Wt.ResultadoPareamentoWt resultado,
            ILabelsOvr labels)
        {
            // The pairing result replaces the URL and the court and always turns the integration
            // on.
            var configuracao = new Service.Wt.ConfiguracaoWt
            {
                Url = resultado.Url!,
                Quadra = resultado.Quadra,
                Habilitado = true
            };

            // Uses the same pending-items check as a manual save.
            if (!ConfirmarTrocaDeUrl(configuracao))
            {
                // Cancelar não aplica nada.
                AtualizarSituacaoOvr(Service.Wt.ServicoWt.Instancia.Situacao);
                return;
            }

            try
            {
                Service.Wt.ServicoWt.Instancia.AplicarConfiguracao(configuracao);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, labels.TituloMensagem,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Código limpo só após aplicação bem-sucedida.
            txtOvrCodigoPareamento.Text = string.Empty;
            // Clears the typed URL and shows the paired court and the enabled state, so a later
            // manual save does not overwrite the pairing.
            txtOvrNovaUrl.Text = string.Empty;
            txtOvrQuadra.Text = configuracao.Quadra.ToString();
            chkOvrHabilitado.IsChecked = true;
            ConfigurarLabelsOvr();

            // Tests at once so the report can say whether the new URL answers; the pairing stays
            // applied even if the test fails.
            Service.Wt.RespostaWt teste = await Service.Wt.ServicoWt.Instancia.TestarConexaoAsync(null);
            AtualizarSituacaoOvr(Service.Wt.ServicoWt.Instancia.Situacao);

            // Missing event or area names show as "-"; the second line holds the test result or
            // the described failure.
            string relato = string.Format(labels.ParearSucesso,
                resultado.Evento ?? "-", resultado.Area ?? "-", configuracao.Quadra)
                + Environment.NewLine
                + (teste.Sucesso
                    ? labels.TesteOk
                    : string.Format(labels.TesteFalhou, DescreverFalha(teste, labels)));

            // Information icon only when the test passed; a failed test is shown as a warning.
            MessageBox.Show(relato, labels.TituloMensagem, MessageBoxButton.OK,
                teste.Sucesso ? MessageBoxImage.Information : MessageBoxImage.Warning);
        }

        /// <summary>Mensagem exibida quando o pareamento falha.</summary>
        public static string DescreverFalhaDoPareamento(Service.Wt.ResultadoPareamentoWt resultado,
            ILabelsOvr labels) => resultado.Estado switch
        {
            Service.Wt.EstadoPareamentoWt.Falhou =>
                resultado.Mensagem ?? labels.ParearRecusado,
            Service.Wt.EstadoPareamentoWt.MuitasTentativas =>
                labels.ParearMuitasTentativas,
            Service.Wt.EstadoPareamentoWt.SemConexao =>
                labels.ParearSemConexao,
            _ => string.Format(labels.ParearFalhou,
                string.IsNullOrWhiteSpace(resultado.Mensagem) ? "-" : resultado.Mensagem)
        };

        /// <summary>
        /// Asks the service to queue the refused items again and confirms it; the status event then
        /// updates the counters.
        /// </summary>
        private void BttnOvrReenviar_Click(object sender, RoutedEventArgs e)
        {
            Service.Wt.ServicoWt.Instancia.ReenviarRecusados();
            MessageBox.Show(LabelsOvr.RecusadosReenviados, LabelsOvr.TituloMensagem,
                MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>Pede confirmação para trocar a URL quando há envios pendentes.</summary>
        private bool ConfirmarTrocaDeUrl(Service.Wt.ConfiguracaoWt nova)
        {
            // Asks only when pending items exist, a URL is already set and the new URL differs
            // from it.
            Service.Wt.ConfiguracaoWt atual = Service.Wt.ServicoWt.Instancia.Configuracao;
            int pendentes = Service.Wt.ServicoWt.Instancia.Situacao.Pendentes;

            if (pendentes == 0 || string.IsNullOrEmpty(atual.Url) || nova.Url == atual.Url)
                return true;

            ILabelsOvr labels = LabelsOvr;
            // Example: 4 pending items and a different URL put 4 into the question; No leaves the
            // configuration unchanged.
            MessageBoxResult resposta = MessageBox.Show(
                string.Format(labels.ConfirmarTrocaDeUrl, pendentes),
                labels.TituloMensagem, MessageBoxButton.YesNo, MessageBoxImage.Warning);

            return resposta == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Tests the typed URL, or the saved URL when the field is empty, without saving anything.
        /// </summary>
        private async void BttnOvrTestar_Click(object sender, RoutedEventArgs e)
        {
            ILabelsOvr labels = LabelsOvr;
            string novaUrl = Service.Wt.ConfiguracaoWt.Normalizar(txtOvrNovaUrl.Text);
            string url = novaUrl.Length > 0
                ? novaUrl
                : Service.Wt.ServicoWt.Instancia.Configuracao.Url;

            // An invalid URL, including none at all, is rejected before any request is made.
            if (!Service.Wt.ConfiguracaoWt.UrlValida(url))
            {
                MessageBox.Show(labels.UrlInvalida, labels.TituloMensagem,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Disabled during the request so the test cannot be started twice.
            bttnOvrTestar.IsEnabled = false;
            txtOvrSituacao.Text = labels.EstadoTestando;
            Service.Wt.RespostaWt resposta =
                await Service.Wt.ServicoWt.Instancia.TestarConexaoAsync(url);
            bttnOvrTestar.IsEnabled = true;
            AtualizarSituacaoOvr(Service.Wt.ServicoWt.Instancia.Situacao);

            if (resposta.Sucesso)
            {
                MessageBox.Show(labels.TesteOk, labels.TituloMensagem,
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(string.Format(labels.TesteFalhou, DescreverFalha(resposta, labels)),
                    labels.TituloMensagem, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Turns a failed response into text: the token and no-connection states use their labels,
        /// and other states show "HTTP" and the code, for example "HTTP 500". Without a code it
        /// shows the message, or an empty text.
        /// </summary>
        public static string DescreverFalha(Service.Wt.RespostaWt resposta, ILabelsOvr labels) =>
            resposta.Estado switch
            {
                Service.Wt.EstadoRespostaWt.NaoAutorizado => labels.EstadoTokenInvalido,
                Service.Wt.EstadoRespostaWt.SemConexao => labels.EstadoSemConexao,
                _ => resposta.Codigo is { } codigo ? $"HTTP {codigo}" : resposta.Mensagem ?? string.Empty
            };

        #endregion

        #region Aba Joystick — captura de botões do controle de arcade

        /// <summary>
        /// Rebuilds the joystick tab, with one bold header per judge followed by one row per mapped
        /// button. Groups appear in the order the judges first occur in the configuration.
        /// </summary>
        private void MontarSlotsJoystick()
        {
            // Returns when the panel does not exist, so no rows are built.
            if (panelJoystickSlots == null)
                return;

            ILabelsSettings labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsSettings;
            lblJoystickTitle.Text = labels.JoystickConfig;
            lblJoystickHint.Text = labels.JoystickHint;
            lblJoystickStatus.Text = "";
            bttnSalvarJoystick.Content = "💾 " + labels.Save.ToUpper();

            panelJoystickSlots.Children.Clear();
            // The old rows are removed, so their label links and any pending capture are dropped
            // with them.
            _labelsPorBotao.Clear();
            _slotEmCaptura = null;

            foreach (var grupo in GlobalRules.GetInstance().JoystickConfiguration.Buttons
                .GroupBy(x => x.Joystick))
            {
                int numeroJuiz = NumeroJuiz(grupo.Key);
                var cabecalho = new TextBlock
                {
                    Text = $"{labels.JoystickJudge} {numeroJuiz}",
                    FontWeight = FontWeights.Bold,
                    Foreground = Brushes.White,
                    Margin = new Thickness(0, 10, 0, 5)
                };
                panelJoystickSlots.Children.Add(cabecalho);

                foreach (Button botao in grupo)
                    panelJoystickSlots.Children.Add(MontarLinhaSlot(botao, labels));
            }
        }

        /// <summary>
        /// Builds one row with four columns: description, the captured value at 150 pixels, a
        /// capture button and a clear button. The buttons' lambdas capture the Button entity they
        /// edit.
        /// </summary>
        private UIElement MontarLinhaSlot(Button botao, ILabelsSettings labels)
        {
            var grid = new Grid { Margin = new Thickness(10, 2, 0, 2) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var descricao = new TextBlock
            {
                Text = DescreverSlot(botao, labels),
                Foreground = Brushes.White,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(descricao, 0);
            grid.Children.Add(descricao);

            var valor = new TextBlock
            {
                Text = DescreverValor(botao),
                Foreground = new SolidColorBrush(Color.FromRgb(0x21, 0x96, 0xF3)),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(valor, 1);
            grid.Children.Add(valor);
            // Registered so that a capture or a clear can update this value text later.
            _labelsPorBotao[botao] = valor;

            var btnCaptura = new System.Windows.Controls.Button
            {
                Content = labels.JoystickCapture,
                Margin = new Thickness(5, 0, 0, 0),
                Padding = new Thickness(10, 4, 10, 4)
            };
            btnCaptura.Click += (_, _) => IniciarCaptura(botao);
            Grid.SetColumn(btnCaptura, 2);
            grid.Children.Add(btnCaptura);

            var btnLimpar = new System.Windows.Controls.Button
            {
                Content = labels.JoystickClear,
                Margin = new Thickness(5, 0, 0, 0),
                Padding = new Thickness(10, 4, 10, 4)
            };
            btnLimpar.Click += (_, _) => LimparSlot(botao);
            Grid.SetColumn(btnLimpar, 3);
            grid.Children.Add(btnLimpar);

            return grid;
        }

        /// <summary>
        /// Maps a judge device to the number shown in the headers and used as the engine key; any
        /// other device counts as judge 1.
        /// </summary>
        private static int NumeroJuiz(DeviceEnum dispositivo) => dispositivo switch
        {
            DeviceEnum.Judge1 => 1,
            DeviceEnum.Judge2 => 2,
            DeviceEnum.Judge3 => 3,
            _ => 1
        };

        /// <summary>
        /// Inverse of NumeroJuiz for engine instances; example: instance 2 gives Judge2, and
        /// instance 7 falls back to Judge1.
        /// </summary>
        private static DeviceEnum JuizPorInstancia(int instancia) => instancia switch
        {
            1 => DeviceEnum.Judge1,
            2 => DeviceEnum.Judge2,
            3 => DeviceEnum.Judge3,
            _ => DeviceEnum.Judge1
        };

        /// <summary>
        /// Example output: the translated punch label, " · ", then the translated red label. Any
        /// athlete other than red is labelled blue.
        /// </summary>
        private string DescreverSlot(Button botao, ILabelsSettings labels)
        {
            string tipo = botao.HitEnum switch
            {
                HitEnum.Punch => labels.ButtonPunch,
                HitEnum.Body => labels.ButtonBody,
                HitEnum.Tech => labels.ButtonTech,
                _ => botao.HitEnum.ToString()
            };
            string atleta = botao.AthleteWinnerEnum == AthleteWinnerEnum.Red
                ? labels.AthleteRed
                : labels.AthleteBlue;
            return $"{tipo} · {atleta}";
        }

        /// <summary>
        /// Shows "—" for an unmapped slot, otherwise the offset followed by the value in
        /// parentheses.
        /// </summary>
        private static string DescreverValor(Button botao)
        {
            if (botao.JoystickOffset == null)
                return "—";
            return $"{botao.JoystickOffset} ({botao.Value})";
        }

        /// <summary>
        /// Arms capture for one slot and makes sure that judge's engine exists. Clicking capture
        /// again on the armed slot cancels; clicking another slot moves the capture to it.
        /// </summary>
        private void IniciarCaptura(Button botao)
        {
            var labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsSettings;

            if (_slotEmCaptura == botao)
            {
                _slotEmCaptura = null;
                lblJoystickStatus.Text = "";
                return;
            }

            _slotEmCaptura = botao;
            lblJoystickStatus.Text = labels.JoystickWaiting;
            GarantirEngineCaptura(NumeroJuiz(botao.Joystick));
        }

        /// <summary>
        /// One engine per judge number, kept until the window closes; repeated captures reuse it.
        /// </summary>
        private void GarantirEngineCaptura(int numeroJuiz)
        {
            if (_enginesCaptura.ContainsKey(numeroJuiz))
                return;

            var engine = new Joysticks.ControllerEngine(numeroJuiz);
            engine.Action += EngineCaptura_Action;
            _enginesCaptura[numeroJuiz] = engine;
        }

        /// <summary>
        /// Stores the first press from the armed slot's judge into that slot and disarms the
        /// capture. It runs on the input thread, so changes happen only inside the dispatched
        /// block.
        /// </summary>
        private void EngineCaptura_Action(object? sender, Joysticks.Events.ActionEventArgs e)
        {
            // Read once: the UI thread may clear the slot while this thread checks it.
            var slot = _slotEmCaptura;
            if (slot == null)
                return;

            // Presses from other judges' controllers are ignored while the capture waits.
            if (JuizPorInstancia(e.Instance) != slot.Joystick)
                return;

            // O evento chega da thread do DirectInput; marshala para a UI.
            Dispatcher.BeginInvoke(() =>
            {
                // Checked again on the UI thread, since the capture may have been cancelled after
                // the event was queued.
                if (_slotEmCaptura == null)
                    return;

                // Writes into the entity held by GlobalRules, so the mapping changes in memory at
                // once; saving is separate.
                _slotEmCaptura.JoystickOffset = e.JoystickState.Offset;
                _slotEmCaptura.Value = e.JoystickState.Value;

                if (_labelsPorBotao.TryGetValue(_slotEmCaptura, out TextBlock label))
                    label.Text = DescreverValor(_slotEmCaptura);

                _slotEmCaptura = null;
                lblJoystickStatus.Text = "";
            });
        }

        /// <summary>
        /// Unmaps the slot by setting both offset and value to null, and refreshes its row to "—".
        /// </summary>
        private void LimparSlot(Button botao)
        {
            botao.JoystickOffset = null;
            botao.Value = null;

            if (_labelsPorBotao.TryGetValue(botao, out TextBlock label))
                label.Text = DescreverValor(botao);
        }

        /// <summary>
        /// The success message is shown only when SalvarJoystick reports success.
        /// </summary>
        private void BttnSalvarJoystick_Click(object sender, RoutedEventArgs e)
        {
            if (!SalvarJoystick())
                return;
            MessageBox.Show(
                CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsSettings.SaveSuccessfully,
                "", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Salva a configuração do joystick direto no banco; false quando a gravação falha.
        /// </summary>
        private bool SalvarJoystick()
        {
            // Writes only the serialized joystick column of the first rules row. It still returns
            // true when no row exists, because only an exception counts as failure.
            try
            {
                string json = Domain.Settings.JoystickConfigSerializer.Serializar(
                    GlobalRules.GetInstance().JoystickConfiguration);

                using BaseContext context = new();
                var rules = context.GlobalRules.FirstOrDefault();
                if (rules != null)
                {
                    rules.JoystickConfig = json;
                    context.SaveChanges();
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Unsubscribes each engine before stopping it so that no late press reaches the closed
        /// window; the dictionary is then emptied.
        /// </summary>
        private void PararEnginesCaptura()
        {
            foreach (Joysticks.ControllerEngine engine in _enginesCaptura.Values)
            {
                engine.Action -= EngineCaptura_Action;
                engine.Parar();
            }
            _enginesCaptura.Clear();
        }

        #endregion

        /// <summary>
        /// Shows the chosen PNG at once and swaps it into GlobalRules. It reaches the database only
        /// through the main save.
        /// </summary>
        private void ChooseImage_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Images (*.PNG)|*.PNG",
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false
            };

            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                logo.Source = new BitmapImage(new Uri(openFileDialog.FileName));
                // The previous image is disposed only after the new one is in place, so
                // GlobalRules never points to a disposed logo.
                var logoAnterior = GlobalRules.GetInstance().Logo;
                GlobalRules.GetInstance().Logo = System.Drawing.Image.FromFile(openFileDialog.FileName);
                logoAnterior?.Dispose();
            }
        }

        private void BttnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Applies the language at once and relabels both the settings and the integration texts.
        /// It is persisted only by the main save. Selections that are not a LanguageEnum, such as
        /// null while the items are replaced, are ignored.
        /// </summary>
        private void CbxLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxLanguage.SelectedValue != null &&
                cbxLanguage.SelectedValue is LanguageEnum language)
            {
                GlobalRules.GetInstance().Language = language;
                ConfiguraLabels();
                ConfigurarLabelsOvr();
            }
        }

        /// <summary>
        /// Detaches from the sensor selected at closing time, since the sensor switch handler has
        /// already moved the subscription. It then drops the service subscription and stops the
        /// capture engines before the base close runs.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            SerialConnection.GetInstance(_connection).Detach(this);
            Service.Wt.ServicoWt.Instancia.SituacaoAlterada -= AtualizarSituacaoOvr;
            PararEnginesCaptura();
            base.OnClosed(e);
        }
    }
}
