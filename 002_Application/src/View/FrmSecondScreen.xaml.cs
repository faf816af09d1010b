/*
 * Shows the current match's scoreboard on a second monitor and turns key presses in that window
 * into calls on the match service. The constructor builds the embedded score control and
 * subscribes to the service's replay event. Closing the window removes that subscription, and
 * Loaded moves the window to the other monitor. DefinirLuta swaps in another match and service
 * while keeping a single subscription. The key handler reads _currentMatch and the old-version
 * setting on every press.
 */
using CrossCutting.Settings;
using System;
using System.Windows;
using System.Windows.Input;
using Domain.Enums;
using Service;
using Domain.Entities;
using System.Windows.Controls;
using Screen = System.Windows.Forms.Screen;
using System.Linq;
using CrossCutting.Settings.Labels.Interfaces;
using CrossCutting.Settings.Labels;

namespace Application.View
{
    public partial class FrmSecondScreen : Window
    {
        public readonly FrmScore FormScore;
        CurrentMatch _currentMatch;
        MatchServiceBase _matchService;

        public FrmSecondScreen(CurrentMatch currentMatch, MatchServiceBase matchService)
        {
            InitializeComponent();
            _currentMatch = currentMatch;
            _matchService = matchService;
            FormScore = new FrmScore(currentMatch, true, false);
            panelScore.Child = FormScore;
            SetLogo();
            AssinarReplay(matchService);
            // The service's event holds a reference to this window, so the handler is removed on
            // close to stop replay updates reaching a closed window.
            Closed += (s, e) => DesassinarReplay();

            // Placement waits for Loaded because PresentationSource.FromVisual returns null until
            // the window is shown; any failure here ends in the catch, which just maximizes.
            Loaded += (s, e) => ConfigureSecondaryScreen();
        }
        private void ConfigureSecondaryScreen()
        {
            try
            {
                var screens = Screen.AllScreens;
                if (screens.Length > 1)
                {
                    // Screen bounds are in device pixels and window positions in device-independent
                    // units, so both are converted with the display scaling.
                    var dispositivo = PresentationSource.FromVisual(this).CompositionTarget;
                    // Tela principal = aquela onde está a janela principal da aplicação, não
                    // a marcada como PrimaryScreen do Windows, achada pelo topo-esquerda da MainWindow;
                    // a "secundária" é a outra.
                    var mainWindow = System.Windows.Application.Current.MainWindow;
                    Screen primaryScreen = null;

                    if (mainWindow != null)
                    {
                        // MainWindow's Left/Top are in device-independent units and are converted
                        // to device pixels to compare with WorkingArea, e.g. at 150% scaling (150,
                        // 80) becomes (225, 120).
                        var mainTopLeft = dispositivo.TransformToDevice.Transform(new System.Windows.Point(mainWindow.Left, mainWindow.Top));
                        // The point is truncated to int; if it lies in no screen's working area,
                        // which excludes the taskbar, primaryScreen stays null and the Windows
                        // primary screen is used.
                        primaryScreen = screens.FirstOrDefault(s => s.WorkingArea.Contains((int)mainTopLeft.X, (int)mainTopLeft.Y));
                    }

                    if (primaryScreen == null)
                        primaryScreen = Screen.PrimaryScreen;

                    // Takes the first screen that is a different object from the chosen main one,
                    // and screens[0] only if none differs.
                    var secondaryScreen = screens.FirstOrDefault(s => s != primaryScreen) ?? screens[0];

                    // WindowState.Normal antes de mover: maximizada num monitor, o Left/Top e
                    // o WindowStartupLocation não valem nada
                    WindowState = WindowState.Normal;
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    var topLeft = dispositivo.TransformFromDevice.Transform(new System.Windows.Point(secondaryScreen.Bounds.Left, secondaryScreen.Bounds.Top));
                    // Width and height go through the same device-to-DIP transform: a 1920x1080
                    // monitor placed at device x 1920, at 150% scaling, gives Left 1280 and a
                    // 1280x720 window.
                    var size = dispositivo.TransformFromDevice.Transform(new System.Windows.Point(secondaryScreen.Bounds.Width, secondaryScreen.Bounds.Height));
                    Left = topLeft.X;
                    Top = topLeft.Y;
                    Width = size.X;
                    Height = size.Y;
                    WindowState = WindowState.Maximized;
                }
                else
                {
                    // With a single screen, or after any exception, the window is simply maximized
                    // where it opened.
                    WindowState = WindowState.Maximized;
                }
            }
            catch
            {
                WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// The score control gets the new match and drops any replay left from the old one. The
        /// replay subscription moves to the new service. The key handler's start and rest checks
        /// then use the new match.
        /// </summary>
        public void DefinirLuta(CurrentMatch currentMatch, MatchServiceBase matchService)
        {
            if (FormScore != null)
                FormScore.SetCurrentMatch(currentMatch);
            FormScore?.OcultarReplay();
            AssinarReplay(matchService);
            _currentMatch = currentMatch;
        }

        private void AssinarReplay(MatchServiceBase matchService)
        {
            // Unsubscribing first keeps exactly one handler on the current service, so passing the
            // same service again does not double replay updates.
            DesassinarReplay();
            _matchService = matchService;
            if (_matchService != null)
                _matchService.ReplayAlterado += MatchService_ReplayAlterado;
        }

        private void DesassinarReplay()
        {
            if (_matchService != null)
                _matchService.ReplayAlterado -= MatchService_ReplayAlterado;
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the raising thread until the score control has shown the new
        /// replay state.
        /// </summary>
        void MatchService_ReplayAlterado(SituacaoDoReplay situacao)
        {
            // volta pra thread da UI
            Dispatcher.Invoke(() => FormScore.ExibirReplay(situacao));
        }

        public void SetLogo()
        {
            FormScore.SetLogo(GlobalRules.GetInstance().Logo);
        }

        public void ScaleLabels(float scaleY)
        {
            if (FormScore != null)
            {
                FormScore.ScaleLabels(scaleY);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter, Space and NumPad1 act in both modes, and the branch below adds the scoring
            // keys only when OldVersion is set.
            if (e.Key == Key.Enter)
                _matchService.Run();
            else if (e.Key == Key.Space)
                _matchService.RunOrPause();
            else if (e.Key == Key.NumPad1)
                _matchService.KyeShiTime();

            if (GlobalRules.GetInstance().OldVersion)
            {
                // Keys 1–4 drive AccessoryCPB1, F1–F4 drive AccessoryCPB2 and 5–8 drive
                // AccessoryCPB3. Each group runs in the order punch blue, punch red, body tech
                // blue, body tech red.
                if (e.Key == Key.D1)
                    _matchService.DevicePressPunch(DeviceEnum.AccessoryCPB1, AthleteWinnerEnum.Blue);

                if (e.Key == Key.D2)
                    _matchService.DevicePressPunch(DeviceEnum.AccessoryCPB1, AthleteWinnerEnum.Red);

                if (e.Key == Key.D3)
                    _matchService.DevicePressBodyTech(DeviceEnum.AccessoryCPB1, AthleteWinnerEnum.Blue);

                if (e.Key == Key.D4)
                    _matchService.DevicePressBodyTech(DeviceEnum.AccessoryCPB1, AthleteWinnerEnum.Red);

                if (e.Key == Key.F1)
                    _matchService.DevicePressPunch(DeviceEnum.AccessoryCPB2, AthleteWinnerEnum.Blue);

                if (e.Key == Key.F2)
                    _matchService.DevicePressPunch(DeviceEnum.AccessoryCPB2, AthleteWinnerEnum.Red);

                if (e.Key == Key.F3)
                    _matchService.DevicePressBodyTech(DeviceEnum.AccessoryCPB2, AthleteWinnerEnum.Blue);

                if (e.Key == Key.F4)
                    _matchService.DevicePressBodyTech(DeviceEnum.AccessoryCPB2, AthleteWinnerEnum.Red);

                if (e.Key == Key.D5)
                    _matchService.DevicePressPunch(DeviceEnum.AccessoryCPB3, AthleteWinnerEnum.Blue);

                if (e.Key == Key.D6)
                    _matchService.DevicePressPunch(DeviceEnum.AccessoryCPB3, AthleteWinnerEnum.Red);

                if (e.Key == Key.D7)
                    _matchService.DevicePressBodyTech(DeviceEnum.AccessoryCPB3, AthleteWinnerEnum.Blue);

                if (e.Key == Key.D8)
                    _matchService.DevicePressBodyTech(DeviceEnum.AccessoryCPB3, AthleteWinnerEnum.Red);

                if (e.Key == Key.Q || e.Key == Key.F8)
                    _matchService.AddBlueBodyPoint(true);
                else if (e.Key == Key.W)
                    _matchService.AddBlueHeadPoint(true);

                // F12 is matched without checking modifiers, so in this mode Shift+F12 also adds a
                // red body point as well as opening the logs.
                if (e.Key == Key.E || e.Key == Key.F12)
                    _matchService.AddRedBodyPoint(true);
                else if (e.Key == Key.R)
                    _matchService.AddRedHeadPoint(true);

                if (e.Key == Key.I)
                    _matchService.AddBluePunchPoint(true);
                else if (e.Key == Key.O)
                    _matchService.AddRedPunchPoint(true);

                if (e.Key == Key.T)
                    _matchService.AddBlueHit();
                else if (e.Key == Key.Y)
                    _matchService.AddRedHit();
            }
            else
            {
                // Penalties are offered only once the match has started and outside rest time, and
                // each needs Yes in the modal dialog before the service is called.
                if ((!_currentMatch.IsNotInitialized && !_currentMatch.IsRestTime) && e.Key == Key.B)
                    if (MessageBox.Show("Add Blue Gam-Jeom", "Confirm?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        _matchService.AddBlueGamJeom();
                if ((!_currentMatch.IsNotInitialized && !_currentMatch.IsRestTime) && e.Key == Key.R)
                    if (MessageBox.Show("Add Red Gam-Jeom", "Confirm?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        _matchService.AddRedGamJeom();
            }

            // Modifiers must equal Shift exactly, so Ctrl+Shift+F12 opens nothing; each press
            // opens a new log window.
            if (Keyboard.Modifiers == ModifierKeys.Shift && e.Key == Key.F12)
                new FrmLogs().Show();
        }
    }
}
