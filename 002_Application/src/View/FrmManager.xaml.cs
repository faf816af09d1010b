/*
 * Runs the operator's main window for a scored match: it builds the current match and its match
 * service from the stored global rules, and routes every input to that service. Inputs come from
 * judge joysticks, keyboard shortcuts, buttons and serial sensor frames, which arrive through the
 * observer Update method. After each match property change, the window re-enables its buttons from
 * the match flags, and it shows dialogs for round winners, final decisions, replays and score
 * corrections when the service calls the static delegates set at construction. On load it offers
 * to resume a saved match snapshot. A second screen, when open, mirrors the score form and is
 * rebound whenever the match is replaced.
 */
using Application.Joysticks;
using Application.Joysticks.Contracts;
using Application.Joysticks.Events;
using Application.Patterns.Factory;
using CrossCutting.Patterns.ObserverPattern;
using CrossCutting.Settings;
using CrossCutting.Settings.Labels.Interfaces;
using Data;
using Domain.Entities;
using Domain.Enums;
using Domain.Rules;
using Domain.Settings;
using Microsoft.EntityFrameworkCore;
using Service;
using Service.Retomada;
using Service.Wt;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Application.Views;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;

namespace Application.View
{
    /// <summary>
    /// Interaction logic for FrmManager.xaml
    /// </summary>
    public partial class FrmManager : Window, IObserver
    {
        /// <summary>
        /// Full-colour sensor pictures, shown while the matching sensor is connected; each stays
        /// null when its resource file is missing.
        /// </summary>
        private BitmapSource? _blueBodyImage;
        private BitmapSource? _redBodyImage;
        private BitmapSource? _blueHeadImage;
        private BitmapSource? _redHeadImage;
        /// <summary>
        /// Grayscale copies of the four sensor pictures, shown while the matching sensor is
        /// disconnected.
        /// </summary>
        private BitmapSource? _blueBodyGrayImage;
        private BitmapSource? _redBodyGrayImage;
        private BitmapSource? _blueHeadGrayImage;
        private BitmapSource? _redHeadGrayImage;
        /// <summary>
        /// Last battery percentage reported for each sensor, with -1 meaning unknown; a disconnect
        /// resets the value to -1 so the panel shows "--" instead of a stale reading.
        /// </summary>
        private int _blueBodyBattery = -1;
        private int _redBodyBattery = -1;
        private int _blueHeadBattery = -1;
        private int _redHeadBattery = -1;
        /// <summary>
        /// UTC time of the last sensor panel refresh, used by Update to skip frames that arrive
        /// within 120 ms of it.
        /// </summary>
        private DateTime _lastSensorUiUpdate = DateTime.MinValue;
        /// <summary>
        /// Set to 1 while a sensor panel refresh is queued on the dispatcher and back to 0 when
        /// that refresh ends, so at most one refresh is pending at a time.
        /// </summary>
        private int _sensorUiUpdateScheduled;

        private readonly FrmScore _formScore;
        /// <summary>
        /// Store for the match snapshot that can be resumed later. It is handed to MatchServiceBase
        /// as a shared static, cleared when a new match is chosen, and disposed when the window
        /// closes.
        /// </summary>
        private readonly GuardaDeRetratoEmSegundoPlano _guardaDeRetrato;
        /// <summary>
        /// Replaced by DefinirLuta whenever a different match is loaded; the old service is
        /// disposed first.
        /// </summary>
        private MatchServiceBase? _matchService;
        private readonly MatchLogService _matchLogService;
        private CurrentMatch _currentMatch;
        /// <summary>
        /// Null while the external screen is closed; its Closed handler resets it to null.
        /// </summary>
        private FrmSecondScreen? _secondScreen;

        /// <summary>
        /// When true, Window_Closing closes the window without asking the operator to confirm.
        /// </summary>
        public static bool EncerrandoParaAtualizacao { get; set; }

        public FrmManager()
        {
            // The file-based snapshot store is wrapped in a background one, and that wrapper is
            // what the match services receive.
            _guardaDeRetrato = new GuardaDeRetratoEmSegundoPlano(new GuardaDeRetratoEmArquivo(GuardaDeRetratoEmArquivo.PastaPadrao));
            _matchLogService = new MatchLogService();
            InitializeComponent();
            Title = $"OblaBex Score v{Assembly.GetExecutingAssembly().GetName().Version}";

            try
            {
                // Must run before the match configuration below is built, since that configuration
                // copies its values from GlobalRules.GeneralConfiguration. If loading fails, the
                // message is shown and construction goes on with whatever GlobalRules already
                // holds.
                LoadInitialConfig();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // Stays disabled until the first match property change sets it from the match state.
            bttnHardwareTest.IsEnabled = false;

            AvisarBackupDeBanco();

            // Subscribes this window to the five serial instances (0 to 4), so that each of them
            // calls Update when it has a frame or a change of connection.
            SerialConnection.GetInstance(0).Attach(this);
            SerialConnection.GetInstance(1).Attach(this);
            SerialConnection.GetInstance(2).Attach(this);
            SerialConnection.GetInstance(3).Attach(this);
            SerialConnection.GetInstance(4).Attach(this);

            // The first match only takes the timing, scoring and victory settings from the global
            // configuration. It is marked as not configured, so Start and Scoreboard refuse to act
            // until a real match is picked in the match manager.
            CurrentMatch currentMatch = new(
                new MatchConfiguration
                {
                    DifferentialScore = GlobalRules.GetInstance().GeneralConfiguration.DifferentialScore,
                    MaxGamJeom = GlobalRules.GetInstance().GeneralConfiguration.MaxGamJeom,
                    Rounds = GlobalRules.GetInstance().GeneralConfiguration.Rounds,
                    RoundTime = GlobalRules.GetInstance().GeneralConfiguration.RoundTime,
                    KyeShiTime = GlobalRules.GetInstance().GeneralConfiguration.KyeShiTime,
                    RestTime = GlobalRules.GetInstance().GeneralConfiguration.RestTime,
                    GoldenRoundTime = GlobalRules.GetInstance().GeneralConfiguration.GoldenRoundTime,
                    VictoryCriteria = GlobalRules.GetInstance().GeneralConfiguration.VictoryCriteria,
                });

            currentMatch.IsConfigured = false;

            MatchFactory matchFactory = new(currentMatch);

            _currentMatch = currentMatch;

            _currentMatch.PropertyChanged += _currentMatch_PropertyChanged;

            _matchService = matchFactory.CreateMatch(false);

            // These delegates are static on MatchServiceBase. Services created later by
            // DefinirLuta therefore reach the same dialogs in this window without being wired
            // again.
            MatchServiceBase.RequestRoundWinner = RequestRoundWinner;

            MatchServiceBase.SolicitarDecisaoFinal = SolicitarDecisaoFinal;

            MatchServiceBase.SolicitarCorrecaoDoRound = SolicitarCorrecaoDoRound;

            MatchServiceBase.GuardaDeRetrato = _guardaDeRetrato;

            // Sound callbacks for the match services. Preload runs once at startup, and Encerrar
            // runs in Window_Closing.
            MatchServiceBase.PlayBoong = Application.Services.PlayerService.PlayBoong;
            MatchServiceBase.PlayDeduction = Application.Services.PlayerService.PlayDeduction;
            MatchServiceBase.PlayHitBody = Application.Services.PlayerService.PlayHitBody;
            MatchServiceBase.PlayHitHead = Application.Services.PlayerService.PlayHitHead;
            MatchServiceBase.PlayMboong = Application.Services.PlayerService.PlayMboong;
            Application.Services.PlayerService.Preload();

            // The score form gets the same match object as the match service. DefinirLuta later
            // rebinds it through SetCurrentMatch instead of creating a new form.
            _formScore = new FrmScore(currentMatch, false, false);

            panelScore.Child = _formScore;

            ServicoWt.Instancia.DefinirLuta(_currentMatch);

            SetLogo();

            ConfiguraLabels();

            LoadSensorImages();

            // Joystick instances 1 to 3 become Judge1 to Judge3 through GetJudgeDevice, and all
            // three share the Controller_Action handler.
            ControllerEngine controller1 = new(1);
            controller1.Action += Controller_Action;

            ControllerEngine controller2 = new(2);
            controller2.Action += Controller_Action;

            ControllerEngine controller3 = new(3);
            controller3.Action += Controller_Action;

            // The resume offer runs before the update check. The update check is told whether a
            // match is running, and right after a resume the match is not yet running.
            Loaded += async (_, _) =>
            {
                OferecerRetomada();
                await FrmAtualizacao.VerificarEmSegundoPlanoAsync(this, LutaEmAndamento());
            };
        }

        /// <summary>
        /// Turns a raw joystick event into a judge press. Events are dropped unless the match is
        /// running or the hardware test is on.
        /// </summary>
        private void Controller_Action(object? sender, ActionEventArgs e)
        {
            if (!_currentMatch.IsRunning && !_matchService.HardwareTest)
            {
                return;
            }

            DeviceEnum judgeDevice = GetJudgeDevice(e.Instance);
            // The button is matched on judge, state value and offset together. If more than one
            // configured entry fits, the first one wins; if none fits, the event is ignored.
            Domain.Entities.Button? button = GlobalRules.GetInstance().JoystickConfiguration.Buttons.FirstOrDefault(x =>
                x.Joystick == judgeDevice &&
                x.Value == e.JoystickState.Value &&
                x.JoystickOffset == e.JoystickState.Offset);

            if (button is null)
            {
                return;
            }

            AcionarGolpeJuiz(judgeDevice, button.HitEnum, button.AthleteWinnerEnum);
        }

        /// <summary>
        /// Entry point shared by the joysticks and the old-version keyboard keys. While the match
        /// runs, only Punch, BodyHit and BodyTechHit reach the service, and any other hit kind is
        /// ignored. During the hardware test, any kind only flashes on the main score form and on
        /// the second screen.
        /// </summary>
        private void AcionarGolpeJuiz(DeviceEnum deviceEnum, HitEnum golpe, AthleteWinnerEnum atleta)
        {
            if (_currentMatch.IsRunning)
            {
                switch (golpe)
                {
                    case HitEnum.Punch:
                        _matchService.DevicePressPunch(deviceEnum, atleta);
                        break;

                    case HitEnum.BodyHit:
                        _matchService.DevicePressBody(deviceEnum, atleta);
                        break;

                    case HitEnum.BodyTechHit:
                        _matchService.DevicePressBodyTech(deviceEnum, atleta);
                        break;
                }
            }
            else if (_matchService.HardwareTest)
            {
                _formScore.FlashJoystickHardwareTest(deviceEnum, golpe, atleta);
                _secondScreen?.FormScore.FlashJoystickHardwareTest(deviceEnum, golpe, atleta);
            }
        }

        /// <summary>
        /// Operator-entered points for the old-version keyboard layout. Head, body and punch points
        /// go in one at a time, and HitToRemove calls AddBlueHit or AddRedHit. Outside a running
        /// match, only the hardware test flash happens.
        /// </summary>
        private void AcionarPontoOperador(AthleteWinnerEnum atleta, HitEnum golpe)
        {
            if (_currentMatch.IsRunning)
            {
                bool isBlue = atleta == AthleteWinnerEnum.Blue;
                switch (golpe)
                {
                    case HitEnum.BodyHit:
                        if (isBlue) _matchService.AddBlueBodyPoint(isSingle: true); else _matchService.AddRedBodyPoint(isSingle: true);
                        break;
                    case HitEnum.HeadHit:
                        if (isBlue) _matchService.AddBlueHeadPoint(isSingle: true); else _matchService.AddRedHeadPoint(isSingle: true);
                        break;
                    case HitEnum.Punch:
                        if (isBlue) _matchService.AddBluePunchPoint(isSingle: true); else _matchService.AddRedPunchPoint(isSingle: true);
                        break;
                    case HitEnum.HitToRemove:
                        if (isBlue) _matchService.AddBlueHit(); else _matchService.AddRedHit();
                        break;
                }
            }
            else if (_matchService.HardwareTest)
            {
                _formScore.FlashSensorHardwareTest(atleta, golpe);
                _secondScreen?.FormScore.FlashSensorHardwareTest(atleta, golpe);
            }
        }

        /// <summary>
        /// An instance number other than 1, 2 or 3 also becomes Judge1, so an unexpected joystick
        /// still counts as the first judge.
        /// </summary>
        private static DeviceEnum GetJudgeDevice(int instance)
        {
            return instance switch
            {
                1 => DeviceEnum.Judge1,
                2 => DeviceEnum.Judge2,
                3 => DeviceEnum.Judge3,
                _ => DeviceEnum.Judge1,
            };
        }

        /// <summary>
        /// Reads the first stored global rules row, with its match configuration, and copies it
        /// field by field into the GlobalRules singleton. On an empty database it first creates and
        /// saves a default row, so later starts read the same values back.
        /// </summary>
        private void LoadInitialConfig()
        {
            using BaseContext context = new();
            GlobalRulesModel? globalRulesModel = context.GlobalRules
                .Include(x => x.MatchConfiguration)
                .FirstOrDefault();

            if (globalRulesModel is null)
            {
                // Times are stored as DateTime values counted from the zero date. For example,
                // RoundTime is new DateTime().AddMinutes(1).AddSeconds(30), which reads as one
                // minute thirty on the first day of year 1.
                globalRulesModel = new GlobalRulesModel
                {
                    Language = LanguageEnum.PT_BR,
                    Logo = [],
                    OldVersion = false,
                    MatchConfiguration = new MatchConfiguration
                    {
                        DifferentialScore = 15,
                        MaxGamJeom = 5,
                        Rounds = 3,
                        RoundTime = new DateTime().AddMinutes(1).AddSeconds(30),
                        KyeShiTime = new DateTime().AddMinutes(1),
                        RestTime = new DateTime().AddMinutes(1),
                        GoldenRoundTime = new DateTime().AddMinutes(1),
                        BodyLevel = 20,
                        HeadLevel = 1,
                        VictoryCriteria = VictoryCriteriaEnum.Points
                    },
                    HeadPoints = 3,
                    HeadTechPoints = 3,
                    BodyPoints = 2,
                    BodyTechPoints = 2,
                    PunchPoints = 1,
                    JudgesCountToConfirm = 2
                };

                context.GlobalRules.Add(globalRulesModel);
                context.SaveChanges();
            }

            GlobalRules globalRules = GlobalRules.GetInstance();
            globalRules.Language = globalRulesModel.Language;
            // A null or empty logo array leaves GlobalRules.Logo null, and SetLogo then passes
            // that null on to the score form.
            if (globalRulesModel.Logo is null || globalRulesModel.Logo.Length == 0)
            {
                globalRules.Logo = null;
            }
            else
            {
                // Not disposed: the image reads from this stream for as long as it lives.
                MemoryStream streamLogo = new(globalRulesModel.Logo, 0, globalRulesModel.Logo.Length);

                globalRules.Logo = System.Drawing.Image.FromStream(streamLogo);
            }
            globalRules.OldVersion = globalRulesModel.OldVersion;
            globalRules.HeadPoints = globalRulesModel.HeadPoints;
            globalRules.HeadTechPoints = globalRulesModel.HeadTechPoints;
            globalRules.BodyPoints = globalRulesModel.BodyPoints;
            globalRules.BodyTechPoints = globalRulesModel.BodyTechPoints;
            globalRules.PunchPoints = globalRulesModel.PunchPoints;
            // The stored judge count and the video quota are passed through normalisers before
            // use, so whatever range those helpers enforce applies to data that was saved earlier.
            globalRules.JudgesCountToConfirm = PontuacaoPadrao.NormalizarConfirmacaoDeJuizes(globalRulesModel.JudgesCountToConfirm);
            // The joystick button map is stored as serialized text in the rules row. It is
            // deserialized here and applied onto the existing JoystickConfiguration object rather
            // than replacing it.
            globalRules.JoystickConfiguration.AplicarDe(JoystickConfigSerializer.Desserializar(globalRulesModel.JoystickConfig));
            globalRules.GeneralConfiguration.DifferentialScore = globalRulesModel.MatchConfiguration.DifferentialScore;
            globalRules.GeneralConfiguration.MaxGamJeom = globalRulesModel.MatchConfiguration.MaxGamJeom;
            globalRules.GeneralConfiguration.GamJeomLateSeconds = globalRulesModel.MatchConfiguration.GamJeomLateSeconds;
            globalRules.GeneralConfiguration.GamJeomLatePoints = globalRulesModel.MatchConfiguration.GamJeomLatePoints;
            globalRules.GeneralConfiguration.CotaDeVideo = ReplayDeVideo.NormalizarCota(globalRulesModel.MatchConfiguration.CotaDeVideo);
            globalRules.GeneralConfiguration.Rounds = globalRulesModel.MatchConfiguration.Rounds;
            globalRules.GeneralConfiguration.RoundTime = globalRulesModel.MatchConfiguration.RoundTime;
            globalRules.GeneralConfiguration.KyeShiTime = globalRulesModel.MatchConfiguration.KyeShiTime;
            globalRules.GeneralConfiguration.RestTime = globalRulesModel.MatchConfiguration.RestTime;
            globalRules.GeneralConfiguration.GoldenRoundTime = globalRulesModel.MatchConfiguration.GoldenRoundTime;
            globalRules.GeneralConfiguration.BodyLevel = globalRulesModel.MatchConfiguration.BodyLevel;
            globalRules.GeneralConfiguration.HeadLevel = globalRulesModel.MatchConfiguration.HeadLevel;
            globalRules.GeneralConfiguration.VictoryCriteria = globalRulesModel.MatchConfiguration.VictoryCriteria;
        }

        /// <summary>
        /// Sets every button caption in the current language. It runs at startup and again after
        /// the settings dialog closes, so a language change takes effect at once.
        /// </summary>
        public void ConfiguraLabels()
        {
            ILabelsManager labelsManager = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager;

            bttnStartRound.Content = labelsManager.StartRound;

            bttnPause.Content = labelsManager.Pause;

            bttnTimeout.Content = labelsManager.Timeout;

            bttnKyeShi.Content = labelsManager.KyeShi;

            bttnMatchLog.Content = labelsManager.MatchLog;

            bttnScoreboard.Content = labelsManager.Scoreboard;

            bttnEndMatch.Content = labelsManager.EndMatch;

            // This caption follows whether the second screen is open. The style of the button is
            // set only in BttnExternalScreen_Click.
            bttnExternalScreen.Content = _secondScreen == null ? labelsManager.ExternalScreenOff : labelsManager.ExternalScreenOn;

            bttnMatchManager.Content = labelsManager.MatchManager.ToUpper();

            bttnHardwareTest.Content = labelsManager.HardwareTest.ToUpper();

            bttnConfiguration.Content = labelsManager.Configuration.ToUpper();

            bttnPotencia.Content = $"⚡ {labelsManager.Potencia.ToUpper()}";

            bttnBuscarAtualizacoes.Content = $"🔄 {labelsManager.CheckUpdates.ToUpper()}";

            lblNotConnected.Text = SerialConnection.IsAnyConnected()
                                    ? labelsManager.Connected
                                    : labelsManager.NotConnected;

            lblNotConfigured.Text = _currentMatch.IsConfigured
                                    ? labelsManager.Configured
                                    : labelsManager.NotConfigured;
        }

        /// <summary>
        /// Refreshes the status indicator and enables each control from the match flags. Match
        /// services can raise PropertyChanged off the UI thread, so the work goes through a
        /// synchronous Dispatcher.Invoke, and any exception is swallowed. Update also calls this
        /// directly with null arguments.
        /// </summary>
        private void _currentMatch_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    ILabelsManager labelsManager = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager;

                    iconReadyToStart.Fill = _currentMatch.IsConfigured
                                            ? Brushes.LimeGreen
                                            : Brushes.Red;

                    lblNotConfigured.Foreground = _currentMatch.IsConfigured
                                                ? Brushes.LimeGreen
                                                : Brushes.Red;

                    lblNotConfigured.Text = _currentMatch.IsConfigured
                                            ? labelsManager.Configured
                                            : labelsManager.NotConfigured;

                    // For example, while paused the Pause, Timeout, KyeShi, MatchLog and
                    // Scoreboard buttons are enabled, and EndMatch too unless the match is
                    // finished. Configuration is disabled only while the match is running.
                    bttnStartRound.IsEnabled = _currentMatch.IsReady;
                    bttnPause.IsEnabled = _currentMatch.IsRunning || _currentMatch.IsPaused || _currentMatch.IsKyeShi;
                    bttnTimeout.IsEnabled = _currentMatch.IsPaused || (_currentMatch.IsRestTime && !_currentMatch.IsReady);
                    bttnKyeShi.IsEnabled = _currentMatch.IsPaused || _currentMatch.IsKyeShi;
                    bttnMatchLog.IsEnabled = _currentMatch.IsPaused || _currentMatch.IsFinished || _currentMatch.IsKyeShi || _currentMatch.IsAguardandoConfirmacao;
                    bttnScoreboard.IsEnabled = _currentMatch.IsPaused || _currentMatch.IsRestTime || _currentMatch.IsFinished || _currentMatch.IsKyeShi;
                    bttnEndMatch.IsEnabled = (_currentMatch.IsPaused && !_currentMatch.IsFinished) || _currentMatch.IsAguardandoConfirmacao;
                    // Replay buttons depend on the quotas and on any replay in progress, so they
                    // are refreshed on every change, like the other buttons.
                    AtualizarBotoesDeReplay();
                    bttnMatchManager.IsEnabled = _currentMatch.IsNotInitialized || _currentMatch.IsFinished;
                    bttnConfiguration.IsEnabled = !_currentMatch.IsRunning;
                    bttnHardwareTest.IsEnabled = _currentMatch.IsNotInitialized || _currentMatch.IsPaused || _currentMatch.IsFinished;

                    // Penalty buttons are usable only while running or paused. Their enabled state
                    // also gates the keyboard penalty shortcuts in Window_KeyDown.
                    btnRemoveBlueGamJeom.IsEnabled = _currentMatch.IsRunning || _currentMatch.IsPaused;
                    btnAddBlueGamJeom.IsEnabled = _currentMatch.IsRunning || _currentMatch.IsPaused;
                    btnRemoveRedGamJeom.IsEnabled = _currentMatch.IsRunning || _currentMatch.IsPaused;
                    btnAddRedGamJeom.IsEnabled = _currentMatch.IsRunning || _currentMatch.IsPaused;
                });
            }
            catch { }
        }

        /// <summary>
        /// Observer callback from the serial instances, which may run off the UI thread. Battery
        /// readings are stored at once. The UI refresh is then throttled twice: by time, to one
        /// every 120 ms, and by the scheduled flag, to one queued refresh.
        /// </summary>
        public void Update(FrameRecept? frameRecept)
        {
            try
            {
                // Battery values are stored before the throttle checks, so a reading that arrives
                // in a skipped frame still shows at the next refresh.
                if (frameRecept is not null && frameRecept.Battery >= 0)
                {
                    UpdateSensorBattery(frameRecept.Device, frameRecept.Battery);
                }

                DateTime now = DateTime.UtcNow;
                // A null frame skips the time check, so connection changes refresh at once. It can
                // still be dropped when a refresh is already queued.
                if (frameRecept is not null && (now - _lastSensorUiUpdate).TotalMilliseconds < 120)
                {
                    return;
                }

                // Exchange sets the flag and returns its previous value. A previous value of 1
                // means a refresh is already pending and will read the latest state.
                if (Interlocked.Exchange(ref _sensorUiUpdateScheduled, 1) == 1)
                {
                    return;
                }

                // Background priority keeps frequent sensor refreshes behind input and rendering
                // work.
                Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        ILabelsManager labelsManager = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager;
                        if (SerialConnection.IsAnyConnected())
                        {
                            // Both branches also re-run the button refresh, since what can be used
                            // depends on the connection as well as on the match state.
                            _currentMatch_PropertyChanged(null, null);
                            iconConnected.Fill = Brushes.LimeGreen;
                            lblNotConnected.Foreground = Brushes.LimeGreen;
                            lblNotConnected.Text = labelsManager.Connected;
                        }
                        else
                        {
                            _currentMatch_PropertyChanged(null, null);
                            iconConnected.Fill = Brushes.Red;
                            lblNotConnected.Foreground = Brushes.Red;
                            lblNotConnected.Text = labelsManager.NotConnected;
                        }

                        UpdateSensorIndicators();
                        // The throttle timestamp is written only after a refresh has actually run.
                        // The finally block clears the flag even if the refresh throws, so later
                        // frames are not blocked forever.
                        _lastSensorUiUpdate = DateTime.UtcNow;
                    }
                    finally
                    {
                        Interlocked.Exchange(ref _sensorUiUpdateScheduled, 0);
                    }
                }, DispatcherPriority.Background);
            }
            catch { }
        }

        /// <summary>
        /// Keyboard shortcuts for the operator. Each shortcut acts only when the matching button is
        /// enabled, so the keyboard follows the same state rules as the mouse. In the else-if
        /// chain, the first match wins, so the Ctrl checks must stay ahead of the plain letter
        /// checks.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so Alt+B
            // and Alt+R are read from SystemKey. Both are marked handled even when the replay
            // button is disabled.
            bool isReplayShortcut = Keyboard.Modifiers == ModifierKeys.Alt &&
                                    e.Key == Key.System &&
                                    (e.SystemKey == Key.B || e.SystemKey == Key.R);

            if (isReplayShortcut)
            {
                if (e.SystemKey == Key.B ? bttnReplayAzul.IsEnabled : bttnReplayVermelho.IsEnabled)
                {
                    SolicitarReplay(e.SystemKey == Key.B ? AthleteWinnerEnum.Blue : AthleteWinnerEnum.Red);
                }

                e.Handled = true;
                return;
            }

            if (bttnStartRound.IsEnabled && e.Key == Key.Enter)
            {
                if (_currentMatch is not null && _currentMatch.IsConfigured)
                {
                    // Enter runs the match only when it is configured, the same rule as
                    // BttnStartRound_Click.
                    _matchService.Run();
                }
                else
                {
                    MessageBox.Show("Configure uma luta antes de iniciar.",
                                    "Aviso",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                }
            }
            else if (bttnPause.IsEnabled && e.Key == Key.Space)
            {
                _matchService.RunOrPause();
            }
            else if (bttnKyeShi.IsEnabled && e.Key == Key.NumPad1)
            {
                _matchService.KyeShiTime();
            }
            else if (btnAddBlueGamJeom.IsEnabled && Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.B)
            {
                if (MessageBox.Show(CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager.RemoveBlueGamJeom,
                                    CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager.Confirm,
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    _matchService.RemoveBlueGamJeom();
                }
            }
            else if (!GlobalRules.GetInstance().OldVersion && btnAddBlueGamJeom.IsEnabled && e.Key == Key.B)
            {
                AplicarGamJeomBlue();
            }
            else if (btnAddRedGamJeom.IsEnabled && Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.R)
            {
                if (MessageBox.Show(CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager.RemoveRedGamJeom,
                                    CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager.Confirm,
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    _matchService.RemoveRedGamJeom();
                }
            }
            else if (!GlobalRules.GetInstance().OldVersion && btnAddRedGamJeom.IsEnabled && e.Key == Key.R)
            {
                AplicarGamJeomRed();
            }
            else if (btnAddBlueGamJeom.IsEnabled && e.Key == Key.Left)
            {
                AplicarGamJeomBlue();
            }
            else if (btnAddRedGamJeom.IsEnabled && e.Key == Key.Right)
            {
                AplicarGamJeomRed();
            }

            // In the old-version layout, the number and function keys act as the three judges and
            // the letter keys as operator points. This block runs after the else-if chain above,
            // so R may also trigger an operator head point after the penalty checks, but Ctrl+R
            // stays the penalty removal only.
            if (GlobalRules.GetInstance().OldVersion)
            {
                // Separate if statements test each key. Digits 1 to 4 act for Judge1, F1 to F4 for
                // Judge2 and digits 5 to 8 for Judge3, each giving punch or body-technique presses
                // for blue or red.
                if (e.Key == Key.D1)
                {
                    AcionarGolpeJuiz(DeviceEnum.Judge1, HitEnum.Punch, AthleteWinnerEnum.Blue);
                }

                if (e.Key == Key.D2)
                {
                    AcionarGolpeJuiz(DeviceEnum.Judge1, HitEnum.Punch, AthleteWinnerEnum.Red);
                }

                if (e.Key == Key.D3)
                {
                    AcionarGolpeJuiz(DeviceEnum.Judge1, HitEnum.BodyTechHit, AthleteWinnerEnum.Blue);
                }

                if (e.Key == Key.D4)
                {
                    AcionarGolpeJuiz(DeviceEnum.Judge1, HitEnum.BodyTechHit, AthleteWinnerEnum.Red);
                }

                if (e.Key == Key.F1)
                {
                    AcionarGolpeJuiz(DeviceEnum.Judge2, HitEnum.Punch, AthleteWinnerEnum.Blue);
                }

                if (e.Key == Key.F2)
                {
                    AcionarGolpeJuiz(DeviceEnum.Judge2, HitEnum.Punch, AthleteWinnerEnum.Red);
                }

                if (e.Key == Key.F3)
                {
                    AcionarGolpeJuiz(DeviceEnum.Judge2, HitEnum.BodyTechHit, AthleteWinnerEnum.Blue);
                }

                if (e.Key == Key.F4)
                {
                    AcionarGolpeJuiz(DeviceEnum.Judge2, HitEnum.BodyTechHit, AthleteWinnerEnum.Red);
                }

                if (e.Key == Key.D5)
                {
                    AcionarGolpeJuiz(DeviceEnum.Judge3, HitEnum.Punch, AthleteWinnerEnum.Blue);
                }

                if (e.Key == Key.D6)
                {
                    AcionarGolpeJuiz(DeviceEnum.Judge3, HitEnum.Punch, AthleteWinnerEnum.Red);
                }

                if (e.Key == Key.D7)
                {
                    AcionarGolpeJuiz(DeviceEnum.Judge3, HitEnum.BodyTechHit, AthleteWinnerEnum.Blue);
                }

                if (e.Key == Key.D8)
                {
                    AcionarGolpeJuiz(DeviceEnum.Judge3, HitEnum.BodyTechHit, AthleteWinnerEnum.Red);
                }

                if (e.Key == Key.Q || e.Key == Key.F8)
                {
                    AcionarPontoOperador(AthleteWinnerEnum.Blue, HitEnum.BodyHit);
                }
                else if (e.Key == Key.W)
                {
                    AcionarPontoOperador(AthleteWinnerEnum.Blue, HitEnum.HeadHit);
                }

                if (e.Key == Key.E || e.Key == Key.F12)
                {
                    AcionarPontoOperador(AthleteWinnerEnum.Red, HitEnum.BodyHit);
                }
                else if (e.Key == Key.R && Keyboard.Modifiers != ModifierKeys.Control)
                {
                    AcionarPontoOperador(AthleteWinnerEnum.Red, HitEnum.HeadHit);
                }

                if (e.Key == Key.I)
                {
                    AcionarPontoOperador(AthleteWinnerEnum.Blue, HitEnum.Punch);
                }
                else if (e.Key == Key.O)
                {
                    AcionarPontoOperador(AthleteWinnerEnum.Red, HitEnum.Punch);
                }

                if (e.Key == Key.T)
                {
                    AcionarPontoOperador(AthleteWinnerEnum.Blue, HitEnum.HitToRemove);
                    return;
                }
                else if (e.Key == Key.Y)
                {
                    AcionarPontoOperador(AthleteWinnerEnum.Red, HitEnum.HitToRemove);
                }
            }
        }

        /// <summary>
        /// The chosen match always starts again as not initialised, and any saved snapshot is
        /// erased because it belongs to the match being replaced. Cancelling the dialog leaves the
        /// current match untouched.
        /// </summary>
        private void BttnMatchManager_Click(object sender, RoutedEventArgs e)
        {
            FrmMatchManager frmMatchManager = new();

            if (frmMatchManager.ShowDialog() == true &&
                frmMatchManager.CurrentMatch is not null)
            {
                MatchServiceBase.GuardaDeRetrato?.Apagar();
                frmMatchManager.CurrentMatch.MatchStatus = MatchStatusEnum.NotInitialized;
                DefinirLuta(frmMatchManager.CurrentMatch);
            }
        }

        /// <summary>
        /// Swaps in a new match and its service. The old service is disposed and the handler is
        /// removed from the old match, so it can no longer change the buttons. The new service,
        /// score form, second screen and the Wt service then all point at the same match object.
        /// </summary>
        private void DefinirLuta(CurrentMatch luta)
        {
            _matchService.Dispose();

            _currentMatch.PropertyChanged -= _currentMatch_PropertyChanged;

            MatchFactory matchFactory = new(luta);
            _currentMatch = luta;
            _matchService = matchFactory.CreateMatch(false);

            _currentMatch.PropertyChanged += _currentMatch_PropertyChanged;

            _formScore.SetCurrentMatch(luta);

            ServicoWt.Instancia.DefinirLuta(luta);

            if (_secondScreen is not null)
            {
                _secondScreen.DefinirLuta(luta, _matchService);
            }

            // Raising Status once, after the handler is attached, makes the buttons reflect the
            // new match at once.
            _currentMatch.OnPropertyChanged(nameof(CurrentMatch.Status));
        }

        /// <summary>
        /// Looks for a saved snapshot when the window loads. A snapshot that cannot be resumed, or
        /// that the operator declines, is erased, so the question is not asked again on the next
        /// start.
        /// </summary>
        private void OferecerRetomada()
        {
            IGuardaDeRetrato? guarda = MatchServiceBase.GuardaDeRetrato;
            RetratoDaLuta? retrato = guarda?.Carregar();

            if (guarda is null || retrato is null) return;

            if (!RetomadaDeLuta.PodeRetomar(retrato))
            {
                guarda.Apagar();
                return;
            }

            ILabelsRetomada textos = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsRetomada;
            bool aceitou = MessageBox.Show(this,
                string.Format(textos.LutaEncontrada,
                    string.IsNullOrWhiteSpace(retrato.MatchNumber) ? "--" : retrato.MatchNumber,
                    retrato.BlueName,
                    retrato.RedName,
                    retrato.CurrentRound,
                    retrato.TotalBluePoints,
                    retrato.TotalRedPoints,
                    retrato.SalvoEm.ToLocalTime().ToString("T")),
                textos.Titulo,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes;

            if (!aceitou)
            {
                guarda.Apagar();
                return;
            }

            // The service must exist before ConcluirRetomada, so DefinirLuta creates it first and
            // the snapshot is then applied to that new service.
            CurrentMatch luta = retrato.ParaLuta();
            CarregarLogosDoCadastro(luta);
            DefinirLuta(luta);
            _matchService.ConcluirRetomada(retrato);
        }

        /// <summary>
        /// Fills the academy logos of a resumed match from its stored fight record. Without a
        /// FightId, or without a matching record, nothing changes. Database errors are swallowed so
        /// the resume still goes on without logos.
        /// </summary>
        private static void CarregarLogosDoCadastro(CurrentMatch luta)
        {
            if (luta.FightId is null)
            {
                return;
            }

            try
            {
                using BaseContext context = new();
                Fight? fight = context.Fights
                    .AsNoTracking()
                    .FirstOrDefault(x => x.Id == luta.FightId.Value);

                if (fight is null)
                {
                    return;
                }

                luta.BlueLogoAcademia = fight.BlueLogoAcademia;
                luta.RedLogoAcademia = fight.RedLogoAcademia;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The visibility of the panel on the main score form decides the direction of the toggle.
        /// The second screen, when open, is shown or hidden to match.
        /// </summary>
        private void BttnHardwareTest_Click(object sender, RoutedEventArgs e)
        {
            if (_formScore.panelHardwareTest.Visibility == Visibility.Visible)
            {
                _matchService.HardwareTestOff();
                _formScore.HideHardwareTest(); // Oculta o painel no FrmScore
                if (_secondScreen?.FormScore != null)
                {
                    _secondScreen.FormScore.HideHardwareTest(); // Oculta o painel na tela secundária
                }
                bttnHardwareTest.Content = "🔌 HARDWARE TEST";
            }
            else
            {
                _matchService.HardwareTestOn();
                _formScore.ShowHardwareTest(); // Exibe o painel no FrmScore
                if (_secondScreen?.FormScore != null)
                {
                    _secondScreen.FormScore.ShowHardwareTest(); // Exibe o painel na tela secundária
                }
                bttnHardwareTest.Content = "✖ CLOSE HARDWARE TEST";
            }
        }

        /// <summary>
        /// Logo and captions are reapplied whatever the dialog returns, since settings may have
        /// been saved before it closed.
        /// </summary>
        private void BttnConfiguration_Click(object sender, RoutedEventArgs e)
        {
            FrmSettings frm = new FrmSettings();
            frm.ShowDialog();
            SetLogo();
            ConfiguraLabels();
        }

        private void BttnPotencia_Click(object sender, RoutedEventArgs e)
        {
            new FrmPotencia().ShowDialog();
        }

        private void BttnBuscarAtualizacoes_Click(object sender, RoutedEventArgs e)
        {
            new FrmAtualizacao(LutaEmAndamento(), null) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// A missing match counts as not running.
        /// </summary>
        private bool LutaEmAndamento()
        {
            return _currentMatch?.IsRunning ?? false;
        }

        private void SetLogo()
        {
            _formScore.SetLogo(GlobalRules.GetInstance().Logo);
            _secondScreen?.SetLogo();
        }

        private void BttnStartRound_Click(object sender, RoutedEventArgs e)
        {
            // Starting needs a configured match; otherwise only a warning is shown.
            if (_currentMatch is not null && _currentMatch.IsConfigured)
            {
                _matchService.Run();
            }
            else
            {
                MessageBox.Show("Configure uma luta antes de iniciar.",
                                "Aviso",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
            }
        }

        private void BttnPause_Click(object sender, RoutedEventArgs e)
        {
            _matchService.RunOrPause();
        }

        private void BttnTimeout_Click(object sender, RoutedEventArgs e)
        {
            _matchService.Timeout();
        }

        private void BttnKyeShi_Click(object sender, RoutedEventArgs e)
        {
            _matchService.KyeShiTime();
        }

        /// <summary>
        /// For a match tied to a stored fight, the persisted logs are shown; otherwise the log list
        /// held in memory is shown.
        /// </summary>
        private void BttnMatchLog_Click(object sender, RoutedEventArgs e)
        {
            List<MatchLog> logs = _currentMatch.MatchLogs;

            if (_currentMatch.FightId is not null)
                logs = _matchLogService.ObterLogsDaLuta(_currentMatch.FightId.Value);

            FrmMatchLog frmMatchLog = new(logs);
            frmMatchLog.ShowDialog();
        }

        private void BttnScoreboard_Click(object sender, RoutedEventArgs e)
        {
            if (_currentMatch is not null && _currentMatch.IsConfigured)
            {
                AbrirEditorDePlacar();
                return;
            }

            MessageBox.Show("Configure uma luta antes de abrir o scoreboard.",
                            "Aviso",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
        }

        /// <summary>
        /// RunOrPause toggles, so it is called only while the match runs, which pauses the clock
        /// before the score is edited.
        /// </summary>
        private void AbrirEditorDePlacar()
        {
            if (_currentMatch.IsRunning)
            {
                _matchService.RunOrPause();
            }

            EditarPlacar();
        }

        /// <summary>
        /// Changes are applied, together with the edit log entries, only when the editor closes
        /// with a true result.
        /// </summary>
        private void EditarPlacar()
        {
            FrmScoreboard frmScoreboard = new(_currentMatch) { Owner = this };
            if (frmScoreboard.ShowDialog() == true)
            {
                _matchService.AplicarEdicaoDoPlacar(frmScoreboard.CurrentMatch, frmScoreboard.LogsDaEdicao);
            }
        }

        private void BttnReplayAzul_Click(object sender, RoutedEventArgs e)
        {
            SolicitarReplay(AthleteWinnerEnum.Blue);
        }

        private void BttnReplayVermelho_Click(object sender, RoutedEventArgs e)
        {
            SolicitarReplay(AthleteWinnerEnum.Red);
        }

        /// <summary>
        /// The service decides whether a replay may start. If IniciarReplay does not return true,
        /// nothing is asked. Yes means accepted, No means rejected, and Cancel or closing the box
        /// gives null. ConcluirReplay runs in all three cases, and only an accepted replay opens
        /// the score editor.
        /// </summary>
        private void SolicitarReplay(AthleteWinnerEnum lado)
        {
            if (_matchService?.IniciarReplay(lado) != true)
            {
                return;
            }

            ILabelsReplay labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsReplay;
            string nome = lado == AthleteWinnerEnum.Blue ? labels.Azul : labels.Vermelho;
            MessageBoxResult resultado = MessageBox.Show(this,
                                                         string.Format(labels.Pergunta, nome),
                                                         labels.Titulo,
                                                         MessageBoxButton.YesNoCancel,
                                                         MessageBoxImage.Question);
            ResultadoDoReplayEnum? resultadoDoReplay = resultado switch
            {
                MessageBoxResult.Yes => ResultadoDoReplayEnum.Aceito,
                MessageBoxResult.No => ResultadoDoReplayEnum.Rejeitado,
                _ => null
            };

            _matchService.ConcluirReplay(resultadoDoReplay);

            if (resultadoDoReplay == ResultadoDoReplayEnum.Aceito) AbrirEditorDePlacar();
        }

        /// <summary>
        /// The captions show the remaining video quota of each side. Whether each button is enabled
        /// comes from ReplayDeVideo, given the match and any side already under replay.
        /// </summary>
        private void AtualizarBotoesDeReplay()
        {
            ILabelsReplay labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsReplay;
            AthleteWinnerEnum? emReplay = _matchService?.ReplayEmAndamento;

            bttnReplayAzul.Content = string.Format(labels.BotaoAzul, _currentMatch.CotaDeVideoAzul);
            bttnReplayVermelho.Content = string.Format(labels.BotaoVermelho, _currentMatch.CotaDeVideoVermelho);
            bttnReplayAzul.IsEnabled = ReplayDeVideo.BotaoHabilitado(_currentMatch, AthleteWinnerEnum.Blue, emReplay);
            bttnReplayVermelho.IsEnabled = ReplayDeVideo.BotaoHabilitado(_currentMatch, AthleteWinnerEnum.Red, emReplay);
        }

        /// <summary>
        /// While a final decision awaits confirmation, the button reopens that decision instead of
        /// asking to end the match.
        /// </summary>
        private void BttnEndMatch_Click(object sender, RoutedEventArgs e)
        {
            if (_currentMatch.IsAguardandoConfirmacao)
            {
                _matchService.ReabrirDecisaoFinal();
                return;
            }

            ILabelsDecisaoFinal labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsDecisaoFinal;
            if (MessageBox.Show(labels.ConfirmarEncerramentoManual,
                                labels.Titulo,
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                _matchService.EncerrarManualmente();
            }
        }

        /// <summary>
        /// Called by the match service, possibly from a worker thread. Invoke blocks that thread
        /// until the dialog closes, and the result is null when the dialog is cancelled.
        /// </summary>
        private DecisaoDoOperador? SolicitarDecisaoFinal(PropostaDeResultado proposta)
        {
            DecisaoDoOperador? decisao = null;
            Dispatcher.Invoke(() =>
            {
                FrmDecisaoFinal frmDecisaoFinal = new(proposta, _currentMatch) { Owner = this };
                if (frmDecisaoFinal.ShowDialog() == true)
                {
                    decisao = frmDecisaoFinal.Decisao;
                }
            });

            return decisao;
        }

        private void BtnRemoveBlueGamJeom_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager.RemoveBlueGamJeom,
                                CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager.Confirm,
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                _matchService.RemoveBlueGamJeom();
            }
        }

        private void BtnAddBlueGamJeom_Click(object sender, RoutedEventArgs e)
        {
            AplicarGamJeomBlue();
        }

        private void BtnAddRedGamJeom_Click(object sender, RoutedEventArgs e)
        {
            AplicarGamJeomRed();
        }

        /// <summary>
        /// Shared by the button, the B key and the Left arrow. In the normal case it asks for
        /// confirmation and adds a penalty of the default size.
        /// </summary>
        private void AplicarGamJeomBlue()
        {
            // Com o relógio na reta final, o operador escolhe quantos pontos vale.
            // Caso a escolha seja cancelada, a punição não é aplicada.
            if (_matchService.EmUltimosSegundos)
            {
                FrmGamJeomTardio escolha = new();

                if (escolha.ShowDialog() == true && escolha.PontosSelecionados.HasValue)
                {
                    _matchService.AddBlueGamJeom(escolha.PontosSelecionados.Value);
                }

                return;
            }

            if (MessageBox.Show(CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager.AddBlueGamJeom,
                CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager.Confirm,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                _matchService.AddBlueGamJeom();
            }
        }

        /// <summary>
        /// Mirror of AplicarGamJeomBlue for red: in the final seconds the operator picks the
        /// points, and a cancelled choice applies nothing; otherwise a Yes confirmation adds the
        /// default penalty.
        /// </summary>
        private void AplicarGamJeomRed()
        {
            if (_matchService.EmUltimosSegundos)
            {
                FrmGamJeomTardio escolha = new();

                if (escolha.ShowDialog() == true && escolha.PontosSelecionados.HasValue)
                {
                    _matchService.AddRedGamJeom(escolha.PontosSelecionados.Value);
                }

                return;
            }

            if (MessageBox.Show(CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager.AddRedGamJeom,
                CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager.Confirm,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                _matchService.AddRedGamJeom();
            }
        }

        private void BtnRemoveRedGamJeom_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager.RemoveRedGamJeom,
                                CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager.Confirm,
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                _matchService.RemoveRedGamJeom();
            }
        }

        /// <summary>
        /// Blocks the calling thread until the round dialog closes. The result is null when
        /// cancelled, a correction request when the operator asks for one, and otherwise the chosen
        /// winner.
        /// </summary>
        private RespostaDoRound RequestRoundWinner(DecisaoDeDesempate decisao)
        {
            RespostaDoRound resposta = null;
            Dispatcher.Invoke(() =>
            {
                FrmFinishRound frmFinishRound = new(true, _currentMatch, decisao);
                frmFinishRound.Owner = this;
                if (frmFinishRound.ShowDialog() == true)
                {
                    resposta = frmFinishRound.SolicitouCorrecao
                               ? RespostaDoRound.Correcao()
                               : new RespostaDoRound(frmFinishRound.Winner);
                }
            });

            return resposta;
        }

        /// <summary>
        /// InvokeAsync queues the work and returns without waiting. ConcluirCorrecaoDoRound runs
        /// after the score editor closes, whether or not edits were applied.
        /// </summary>
        private void SolicitarCorrecaoDoRound()
        {
            Dispatcher.InvokeAsync(() =>
            {
                EditarPlacar();
                _matchService.ConcluirCorrecaoDoRound();
            });
        }

        /// <summary>
        /// The second screen shares the current match and service. The Closed handler resets the
        /// field and the button when the operator closes that window directly.
        /// </summary>
        private void BttnExternalScreen_Click(object sender, RoutedEventArgs e)
        {
            if (_secondScreen == null)
            {
                // Coloca na tela
                _secondScreen = new FrmSecondScreen(_currentMatch, _matchService);
                _secondScreen.Show();

                _secondScreen.Closed += (s, args) =>
                {
                    _secondScreen = null;
                    bttnExternalScreen.Style = (Style)FindResource("ExternalScreenButtonRed");
                    bttnExternalScreen.Content = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager.ExternalScreenOff;
                };

                bttnExternalScreen.Style = (Style)FindResource("ExternalScreenButtonGreen");
                bttnExternalScreen.Content = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager.ExternalScreenOn;
            }
            else
            {
                _secondScreen.Close();
                _secondScreen = null;
                bttnExternalScreen.Style = (Style)FindResource("ExternalScreenButtonRed");
                bttnExternalScreen.Content = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager.ExternalScreenOff;
            }
        }

        /// <summary>
        /// Unless closing for an update, a No cancels the close. Otherwise the serial links are
        /// dropped, then the match service, the snapshot store and the sound player are shut down.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!EncerrandoParaAtualizacao && MessageBox.Show(this,
                           CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager.Exit,
                           CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsManager.Confirm,
                           MessageBoxButton.YesNo,
                           MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                e.Cancel = true;
                return;
            }

            foreach (SerialConnection sc in SerialConnection.GetAllInstance())
                sc.Disconnected();

            _matchService?.Dispose();
            _guardaDeRetrato.Dispose();
            Application.Services.PlayerService.Encerrar();
        }

        /// <summary>
        /// Marks Enter and Space as handled on buttons, so a focused button is not activated by
        /// those keys.
        /// </summary>
        private void Button_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Loads the four pictures and makes grayscale copies, starting with the grayscale set, as
        /// if no sensor were connected. Any error leaves the pictures empty.
        /// </summary>
        private void LoadSensorImages()
        {
            try
            {
                _blueBodyImage = LoadImage("Resources/Sensors/blue_body.png");
                _redBodyImage = LoadImage("Resources/Sensors/red_body.png");
                _blueHeadImage = LoadImage("Resources/Sensors/blue_head.png");
                _redHeadImage = LoadImage("Resources/Sensors/red_head.png");

                _blueBodyGrayImage = ConvertToGrayscale(_blueBodyImage);
                _redBodyGrayImage = ConvertToGrayscale(_redBodyImage);
                _blueHeadGrayImage = ConvertToGrayscale(_blueHeadImage);
                _redHeadGrayImage = ConvertToGrayscale(_redHeadImage);

                picBlueBody.Source = _blueBodyGrayImage;
                picRedBody.Source = _redBodyGrayImage;
                picBlueHead.Source = _blueHeadGrayImage;
                picRedHead.Source = _redHeadGrayImage;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Missing files give null. OnLoad reads the whole file at EndInit, so the file is not held
        /// open. Freeze makes the bitmap immutable and usable from other threads.
        /// </summary>
        private static BitmapSource? LoadImage(string relativePath)
        {
            string? fullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath);
            if (File.Exists(fullPath))
            {
                BitmapImage bitmap = new();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(fullPath, UriKind.Absolute);
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
            return null;
        }

        /// <summary>
        /// Copies the pixels, overwrites the first three bytes of each four-byte group with one
        /// weighted value, and builds a new bitmap with the same size, DPI, format and palette.
        /// </summary>
        private static BitmapSource? ConvertToGrayscale(BitmapSource? source)
        {
            if (source is null) return null;

            // The stride rounds the row size up to whole bytes. For example, 10 pixels at 32 bits
            // per pixel give (320 + 7) / 8 = 40 bytes.
            int stride = (source.PixelWidth * source.Format.BitsPerPixel + 7) / 8;
            byte[] pixels = new byte[stride * source.PixelHeight];
            source.CopyPixels(pixels, stride, 0);

            // The loop steps four bytes per pixel and leaves the fourth byte of each group
            // unchanged. The first byte gets weight 0.114 and the third byte gets 0.299.
            for (int i = 0; i < pixels.Length; i += 4)
            {
                // The luminance weights 0.299, 0.587 and 0.114 sum to 1, so the result stays
                // within 0..255. For example, bytes (100, 200, 50) give 11.4 + 117.4 + 14.95 = 143.
                byte gray = (byte)(pixels[i] * 0.114 + pixels[i + 1] * 0.587 + pixels[i + 2] * 0.299);
                pixels[i] = gray;
                pixels[i + 1] = gray;
                pixels[i + 2] = gray;
            }

            return BitmapSource.Create(
                source.PixelWidth, source.PixelHeight,
                source.DpiX, source.DpiY,
                source.Format, source.Palette,
                pixels, stride);
        }

        /// <summary>
        /// Records a reading for the four sensor devices only; frames from any other device are
        /// ignored.
        /// </summary>
        private void UpdateSensorBattery(DeviceEnum device, int battery)
        {
            switch (device)
            {
                case DeviceEnum.BlueBody:
                    _blueBodyBattery = battery;
                    break;
                case DeviceEnum.RedBody:
                    _redBodyBattery = battery;
                    break;
                case DeviceEnum.BlueHead:
                    _blueHeadBattery = battery;
                    break;
                case DeviceEnum.RedHead:
                    _redHeadBattery = battery;
                    break;
            }
        }

        /// <summary>
        /// A sensor counts as connected when any serial instance reports it connected.
        /// </summary>
        private void UpdateSensorIndicators()
        {
            SerialConnection[] allInstances = SerialConnection.GetAllInstance();

            // Quando o sensor cai, a imagem e o indicador de bateria apagam juntos.
            AtualizarIndicadorDeSensor(allInstances.Any(x => x.BlueBodyIsConnected), picBlueBody, _blueBodyImage, _blueBodyGrayImage,
                lblBlueBodyBattery, iconBlueBodyBattery, ref _blueBodyBattery);

            AtualizarIndicadorDeSensor(allInstances.Any(x => x.RedBodyIsConnected), picRedBody, _redBodyImage, _redBodyGrayImage,
                lblRedBodyBattery, iconRedBodyBattery, ref _redBodyBattery);

            AtualizarIndicadorDeSensor(allInstances.Any(x => x.BlueHeadIsConnected), picBlueHead, _blueHeadImage, _blueHeadGrayImage,
                lblBlueHeadBattery, iconBlueHeadBattery, ref _blueHeadBattery);

            AtualizarIndicadorDeSensor(allInstances.Any(x => x.RedHeadIsConnected), picRedHead, _redHeadImage, _redHeadGrayImage,
                lblRedHeadBattery, iconRedHeadBattery, ref _redHeadBattery);
        }

        /// <summary>
        /// Shows the coloured picture while connected and the grayscale one otherwise. Through the
        /// ref parameter it also resets the stored battery field, so the label shows "--" until a
        /// new reading arrives.
        /// </summary>
        private static void AtualizarIndicadorDeSensor(
            bool vivo,
            Image imagem,
            BitmapSource? colorida,
            BitmapSource? cinza,
            TextBlock bateria,
            System.Windows.Shapes.Ellipse iconeBateria,
            ref int nivelDeBateria)
        {
            if (!vivo)
            {
                nivelDeBateria = -1;
            }

            imagem.Source = vivo ? colorida : cinza;
            UpdateBatteryIndicator(bateria, iconeBateria, nivelDeBateria);
        }

        /// <summary>
        /// Bands: 50 and above, 20 to 49, and 0 to 19 each get their own colour, while negative
        /// values show "--" in gray. For example, 35 falls in the middle band. New brushes are
        /// created on each call.
        /// </summary>
        private static void UpdateBatteryIndicator(TextBlock label, System.Windows.Shapes.Ellipse icon, int battery)
        {
            if (battery >= 0)
            {
                label.Text = $"{battery}%";
                if (battery >= 50)
                {
                    label.Foreground = new SolidColorBrush(Color.FromRgb(76, 175, 80));
                    icon.Fill = new SolidColorBrush(Color.FromRgb(76, 175, 80));
                }
                else if (battery >= 20)
                {
                    label.Foreground = new SolidColorBrush(Color.FromRgb(255, 152, 0));
                    icon.Fill = new SolidColorBrush(Color.FromRgb(255, 152, 0));
                }
                else
                {
                    label.Foreground = new SolidColorBrush(Color.FromRgb(244, 67, 54));
                    icon.Fill = new SolidColorBrush(Color.FromRgb(244, 67, 54));
                }
            }
            else
            {
                label.Text = "--";
                label.Foreground = new SolidColorBrush(Color.FromRgb(80, 80, 80));
                icon.Fill = new SolidColorBrush(Color.FromRgb(80, 80, 80));
            }
        }

        /// <summary>
        /// Warns at startup only when BaseContext reports a backup path, which is shown to the
        /// operator in the message.
        /// </summary>
        private void AvisarBackupDeBanco()
        {
            string? caminho = BaseContext.CaminhoBackupBanco;
            if (string.IsNullOrEmpty(caminho))
            {
                return;
            }

            ILabelsMatchManager labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsMatchManager;
            MessageBox.Show(string.Format(labels.DatabaseBackupCreated, caminho),
                            labels.FightManagerTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
        }
    }
}
