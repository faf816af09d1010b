/*
 * Draws a live scoreboard for a two-athlete match and keeps it in step with a CurrentMatch object
 * and with frames from five serial connections. The constructor subscribes to the match's
 * PropertyChanged event and registers as an observer on connections 0 to 4. Property changes are
 * moved onto the UI thread and sorted by property name into partial refreshes, while UpdateUI
 * redraws everything. Two MatrizDePontos objects hold each athlete's judge votes and points, and
 * they are drawn as rows of indicator images. When _secondScreen is set, every left/right pair
 * shows the other athlete. CleanUp undoes both subscriptions and must be called when the control
 * is discarded.
 */
using Application.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using CrossCutting.Patterns.ObserverPattern;
using CrossCutting.Settings;
using Domain.Entities;
using Domain.Enums;
using Service.Placar;

namespace Application.View
{
    /// <summary>
    /// Lógica interna para FrmScore.xaml
    /// </summary>
    public partial class FrmScore : UserControl, IObserver
    {
        /// <summary>
        /// The match being displayed. Change it only through SetCurrentMatch, which moves the
        /// PropertyChanged handler from the old match to the new one, so no handler is left
        /// attached to a replaced match.
        /// </summary>
        private CurrentMatch CurrentMatch { get; set; }
        private FrmWinner _frmWinner { get; set; }

        /// <summary>
        /// Passed as the size argument to both point matrices below. Both athletes therefore get
        /// the same capacity.
        /// </summary>
        private const int MaxPointsInMatrix = 12;
        /// <summary>
        /// When true, each control named Blue shows the red athlete's data and each control named
        /// Red shows the blue athlete's. Every side-dependent assignment in this class picks its
        /// source through this flag.
        /// </summary>
        private bool _secondScreen;
        private bool _isScoreboard;
        /// <summary>
        /// Incremented by every ExibirReplay and OcultarReplay call. A delayed hide of the replay
        /// panel takes effect only if this value has not changed since the call that scheduled it.
        /// </summary>
        private int _versaoDoReplay;

        // Hardware Test Images and State
        private BitmapSource _blueBodyImage;
        private BitmapSource _redBodyImage;
        private BitmapSource _blueHeadImage;
        private BitmapSource _redHeadImage;
        
        /// <summary>
        /// Gray copies made by ConvertToGrayscale in LoadSensorImages. They stay null until
        /// ShowHardwareTest or the reset button runs that method, and until then FlashSensorImage
        /// returns without doing anything.
        /// </summary>
        private BitmapSource _blueBodyGrayImage;
        private BitmapSource _redBodyGrayImage;
        private BitmapSource _blueHeadGrayImage;
        private BitmapSource _redHeadGrayImage;

        // Indicator Images (Small circles)
        private BitmapSource _bluePunchIndicatorImage;
        /// <summary>
        /// The pair used for a row is chosen by GetIndicatorImage from the hit type and the side.
        /// They are loaded once in the constructor, from the same resource files the hardware test
        /// reloads for its sensor pictures.
        /// </summary>
        private BitmapSource _redPunchIndicatorImage;
        private BitmapSource _blueBodyIndicatorImage;
        private BitmapSource _redBodyIndicatorImage;
        private BitmapSource _blueHeadIndicatorImage;
        private BitmapSource _redHeadIndicatorImage;

        /// <summary>
        /// Point at the left and right matrix panels from the XAML. On the second screen the "blue"
        /// panel holds the red athlete's rows, as UpdatePointMatrices decides.
        /// </summary>
        private StackPanel _bluePointsMatrix;
        private StackPanel _redPointsMatrix;
        /// <summary>
        /// Always hold the blue and red athletes' rows respectively, whatever side of the screen
        /// they are drawn on. Only UpdatePointWindows updates them.
        /// </summary>
        private readonly MatrizDePontos _matrizAzul = new MatrizDePontos(MaxPointsInMatrix);
        private readonly MatrizDePontos _matrizVermelha = new MatrizDePontos(MaxPointsInMatrix);
        /// <summary>
        /// How long an accepted or rejected replay result stays on screen before ExibirReplay's
        /// delayed hide runs.
        /// </summary>
        private static readonly TimeSpan TempoDoResultadoDoReplay = TimeSpan.FromSeconds(3);

        private double _scale = 1;


        /// <summary>
        /// The order of these steps matters. InitializeComponent creates the named elements, and
        /// InitializePointMatrices must run before SetCurrentMatch because UpdatePointWindows
        /// returns early while the panel fields are null. The indicator images must be loaded
        /// before the first render, and _secondScreen must be set before UpdateUI so the first
        /// paint is already mirrored.
        /// </summary>
        public FrmScore(CurrentMatch currentMatch, bool secondScreen = false, bool isScoreboard = false)
        {
            InitializeComponent();
            InitializePointMatrices();
            LoadJudgeIndicatorImages();

            _secondScreen = secondScreen;
            _isScoreboard = isScoreboard;
            SetCurrentMatch(currentMatch);
            
            ConfiguraLabels();
            // Each frame from connections 0 to 4 reaches this control through Update. CleanUp
            // detaches from the same five instances.
            SerialConnection.GetInstance(0).Attach(this);
            SerialConnection.GetInstance(1).Attach(this);
            SerialConnection.GetInstance(2).Attach(this);
            SerialConnection.GetInstance(3).Attach(this);
            SerialConnection.GetInstance(4).Attach(this);
        }


        public void ConfiguraLabels()
        {
            var labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsScore;
        }

        /// <summary>
        /// Looks up the code in CountryFlagService's list, ignoring case, and shows the matching
        /// flag from the application's Resources/Flag pack resources. A null control does nothing.
        /// Any exception during the lookup or the bitmap creation is swallowed, which leaves
        /// whatever image was there before.
        /// </summary>
        private void LoadCountryFlag(Image imageControl, string countryCode)
        {
            if (imageControl == null)
                return;

            // An empty code clears the image, so a previous athlete's flag is not left shown.
            if (string.IsNullOrEmpty(countryCode))
            {
                imageControl.Source = null;
                return;
            }

            try
            {
                var countries = CountryFlagService.GetAllCountries();
                // The comparison ignores case, so a stored code "bra" matches a country whose Code
                // is "BRA".
                var country = countries.FirstOrDefault(c => c.Code.Equals(countryCode, StringComparison.OrdinalIgnoreCase));
                
                // If no country matches, Source is not touched, so an unknown code keeps the
                // previously shown flag rather than clearing it.
                if (country != null)
                {
                    var imagePath = $"pack://application:,,,/Resources/Flag/{country.FlagFileName}";
                    imageControl.Source = new BitmapImage(new Uri(imagePath, UriKind.Absolute));
                }
            }
            catch
            {
            }
        }

        /// <summary>Shows the event logo, or nothing when there is none.</summary>
        public void SetLogo(System.Drawing.Image? logo)
        {
            if (logo == null)
            {
                imgLogo.Source = null;
                return;
            }
            // Converts the System.Drawing image to a WPF image by writing it as PNG into a memory
            // stream. BitmapCacheOption.OnLoad decodes the pixels during Create, so the using
            // declaration can dispose the stream when the method returns.
            using var ms = new MemoryStream();
            logo.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            // Save leaves the stream positioned at its end. Without rewinding, the decoder would
            // find no data.
            ms.Position = 0;
            imgLogo.Source = BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        }

        /// <summary>
        /// An academy logo takes priority over the country flag. A null or empty byte array, or
        /// bytes that fail to decode (caught below), fall through to LoadCountryFlag with the
        /// country code.
        /// </summary>
        private void LoadFlagOrLogo(Image imageControl, string countryCode, byte[]? logoBytes)
        {
            if (logoBytes != null && logoBytes.Length > 0)
            {
                try
                {
                    using (var ms = new MemoryStream(logoBytes))
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        // OnLoad reads the whole stream during EndInit, so disposing the stream
                        // when the using block ends does not empty the bitmap. Freeze makes the
                        // bitmap immutable so it can be shared across threads.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.StreamSource = ms;
                        bitmap.EndInit();
                        bitmap.Freeze();
                        imageControl.Source = bitmap;
                        // The return is inside the using block, so the stream is disposed here
                        // after decoding, and the flag fallback is skipped.
                        return;
                    }
                }
                catch
                {
                    // fallback
                }
            }
            
            LoadCountryFlag(imageControl, countryCode);
        }

        /// <summary>
        /// Detaches the handler from the previous match first, so that match stops driving this
        /// control, then subscribes to the new one and redraws everything. A null argument throws
        /// at the subscription line, because the new match is dereferenced there.
        /// </summary>
        public void SetCurrentMatch(CurrentMatch currentMatch)
        {
            if (CurrentMatch != null)
            {
                CurrentMatch.PropertyChanged -= CurrentMatch_PropertyChanged;
            }
            
            CurrentMatch = currentMatch;
            
            CurrentMatch.PropertyChanged += CurrentMatch_PropertyChanged;
            UpdateUI();
        }

        /// <summary>
        /// Full redraw used when a match is assigned. Besides refreshing every label, it puts the
        /// layout back to the scoring view: it hides the winner overlay and the per-round rows,
        /// shows the point matrices, and rebuilds both matrices from scratch with reset set to
        /// true.
        /// </summary>
        private void UpdateUI()
        {
            if (CurrentMatch == null) return;

            lblRound.Text = CurrentMatch.CurrentRound.ToString();
            lblTime.Text = CurrentMatch.CurrentRoundTimeString;
            lblMatchNumber.Text = CurrentMatch.MatchNumber;

            UpdateMainPointsLabels();

            // Mirroring example: on the second screen the left gam-jeom label gets RedGamJeom, so
            // with blue at 1 and red at 3 the left label reads "3" and the right reads "1".
            lblBlueGamjeom.Text = _secondScreen
                ? CurrentMatch.RedGamJeom.ToString()
                : CurrentMatch.BlueGamJeom.ToString();

            lblRedGamjeom.Text = _secondScreen
                ? CurrentMatch.BlueGamJeom.ToString()
                : CurrentMatch.RedGamJeom.ToString();

            lblBlueName.Text = _secondScreen ? CurrentMatch.RedName : CurrentMatch.BlueName;
            lblRedName.Text = _secondScreen ? CurrentMatch.BlueName : CurrentMatch.RedName;
            
            LoadFlagOrLogo(imgBlueFlag, _secondScreen ? CurrentMatch.RedSigla : CurrentMatch.BlueSigla, _secondScreen ? CurrentMatch.RedLogoAcademia : CurrentMatch.BlueLogoAcademia);
            LoadFlagOrLogo(imgRedFlag, _secondScreen ? CurrentMatch.BlueSigla : CurrentMatch.RedSigla, _secondScreen ? CurrentMatch.BlueLogoAcademia : CurrentMatch.RedLogoAcademia);

            AtualizarSiglas();
            AtualizarCorDosPontos();

            // Counts only entries equal to HitEnum.hit. A list of hit, punch, hit gives "2"; the
            // other hit types in the list are left out of this count.
            var blueHits = CurrentMatch.BlueHits.Count(x => x == HitEnum.hit).ToString();
            var redHits = CurrentMatch.RedHits.Count(x => x == HitEnum.hit).ToString();

            lblBlueHitsPoints.Text = _secondScreen ? redHits : blueHits;
            lblRedHitsPoints.Text = _secondScreen ? blueHits : redHits;

            AtualizarBolinhasDosRounds();
            AplicarPaletas();

            // Update level displays
            lblBlueBodyLevel.Text = CurrentMatch.MatchConfiguration.BodyLevel.ToString();
            lblRedHeadLevel.Text = CurrentMatch.MatchConfiguration.HeadLevel.ToString();

            // The Status branch of CurrentMatch_PropertyChanged may show the round rows again and
            // hide the matrices while the match is between rounds.
            panelWinner.Visibility = Visibility.Collapsed;
            panelBlueRoundIndicators.Visibility = Visibility.Collapsed;
            panelRedRoundIndicators.Visibility = Visibility.Collapsed;
            viewboxBluePoints.Visibility = Visibility.Visible;
            viewboxRedPoints.Visibility = Visibility.Visible;
            panelBluePointsMatrix.Visibility = Visibility.Visible;
            panelRedPointsMatrix.Visibility = Visibility.Visible;

            // With reset set to true, both matrices are cleared and rebuilt from the current hit
            // lists before the judge votes are applied.
            UpdatePointWindows(true);
        }

        /// <summary>
        /// Switches the big number between two modes. Between rounds, as
        /// ApresentacaoDoPlacar.MostraRoundsNoIntervalo decides, it shows rounds won, opens the
        /// indicator rows and tightens the margins. Otherwise it shows total points and collapses
        /// the indicator rows to zero height. It ends by recoloring, because the text has just
        /// changed.
        /// </summary>
        private void UpdateMainPointsLabels()
        {
            if (CurrentMatch == null)
                return;

            // The same test is used by AplicarPaletas and by the Status branch. That keeps the
            // number, the colors and which panels are visible in agreement.
            if (ApresentacaoDoPlacar.MostraRoundsNoIntervalo(CurrentMatch))
            {
                lblBluePoints.Text = (_secondScreen ? CurrentMatch.RedRoundsWin : CurrentMatch.BlueRoundsWin).ToString();
                lblRedPoints.Text = (_secondScreen ? CurrentMatch.BlueRoundsWin : CurrentMatch.RedRoundsWin).ToString();
                
                // A star height shares the grid's leftover space with its other star rows, so 0.48
                // is a proportion, not pixels.
                linhaBlueIndicadores.Height = new GridLength(0.48, GridUnitType.Star);
                linhaRedIndicadores.Height = new GridLength(0.48, GridUnitType.Star);
                
                viewboxBluePoints.Margin = new Thickness(40, 10, 40, 30);
                viewboxRedPoints.Margin = new Thickness(40, 10, 40, 30);
            }
            else
            {
                lblBluePoints.Text = _secondScreen
                    ? CurrentMatch.TotalRedPoints.ToString()
                    : CurrentMatch.TotalBluePoints.ToString();

                lblRedPoints.Text = _secondScreen
                    ? CurrentMatch.TotalBluePoints.ToString()
                    : CurrentMatch.TotalRedPoints.ToString();
                
                // A zero height hides the indicator rows while still keeping them in the grid, so
                // the interval mode can reopen them just by setting a star height.
                linhaBlueIndicadores.Height = new GridLength(0);
                linhaRedIndicadores.Height = new GridLength(0);
                
                viewboxBluePoints.Margin = new Thickness(40);
                viewboxRedPoints.Margin = new Thickness(40);
            }

            AtualizarCorDosPontos();
        }

        /// <summary>
        /// Highlights the leader's number in yellow. Both numbers are reset to white first, so a
        /// highlight from an earlier leader does not stay when the lead changes or during rest.
        /// </summary>
        private void AtualizarCorDosPontos()
        {
            if (CurrentMatch == null)
                return;

            lblBluePoints.Foreground = Brushes.White;
            lblRedPoints.Foreground = Brushes.White;

            // Intervalos e Descanso: mostra o placar normalmente sem destaque de vencedor.
            if (CurrentMatch.IsRestTime || CurrentMatch.AthleteWinning == AthleteWinnerEnum.None)
                return;

            // The leader is compared against the athlete that ApresentacaoDoPlacar places on each
            // screen side, not against blue and red directly. This makes the highlight follow the
            // mirroring on the second screen.
            if (CurrentMatch.AthleteWinning == ApresentacaoDoPlacar.AtletaDaEsquerda(_secondScreen))
                lblBluePoints.Foreground = PaletaDoPlacar.AmareloDestaque;
            else if (CurrentMatch.AthleteWinning == ApresentacaoDoPlacar.AtletaDaDireita(_secondScreen))
                lblRedPoints.Foreground = PaletaDoPlacar.AmareloDestaque;
        }

        private void AtualizarSiglas()
        {
            // A null code gives empty text through ?. and ??. Otherwise the code is shown in upper
            // case, so "bra" displays as "BRA".
            lblBlueSigla.Text = (_secondScreen ? CurrentMatch.RedSigla : CurrentMatch.BlueSigla)?.ToUpper() ?? string.Empty;
            lblRedSigla.Text = (_secondScreen ? CurrentMatch.BlueSigla : CurrentMatch.RedSigla)?.ToUpper() ?? string.Empty;
        }

        /// <summary>
        /// Colors each side from the palette of the athlete shown there. Between rounds the points
        /// panel uses the palette's dimmed brush and both hit-count panels are collapsed.
        /// </summary>
        private void AplicarPaletas()
        {
            if (CurrentMatch == null)
                return;

            var paletaDaEsquerda = PaletaDoPlacar.Do(ApresentacaoDoPlacar.AtletaDaEsquerda(_secondScreen));
            var paletaDaDireita = PaletaDoPlacar.Do(ApresentacaoDoPlacar.AtletaDaDireita(_secondScreen));
            // A single call decides the interval look for both sides, so the two sides cannot
            // disagree.
            var emIntervalo = ApresentacaoDoPlacar.MostraRoundsNoIntervalo(CurrentMatch);

            panelBlueAthleteContainer.Background = paletaDaEsquerda.FaixaNome;
            panelBlueContainer.Background = paletaDaEsquerda.ColunaExterna;
            BlueGamJeomGrid.Background = paletaDaEsquerda.ColunaExterna;
            bordaBluePainel.Background = emIntervalo
                ? paletaDaEsquerda.PainelApagado
                : paletaDaEsquerda.PainelPontos;

            panelRedAthleteContainer.Background = paletaDaDireita.FaixaNome;
            panelRedContainer.Background = paletaDaDireita.ColunaExterna;
            RedGamJeomGrid.Background = paletaDaDireita.ColunaExterna;
            bordaRedPainel.Background = emIntervalo
                ? paletaDaDireita.PainelApagado
                : paletaDaDireita.PainelPontos;

            painelBlueHits.Visibility = emIntervalo ? Visibility.Collapsed : Visibility.Visible;
            painelRedHits.Visibility = emIntervalo ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Redraws the yellow dots for rounds won on each side, choosing the source athlete through
        /// _secondScreen.
        /// </summary>
        private void AtualizarBolinhasDosRounds()
        {
            if (CurrentMatch == null)
                return;

            var roundsDaEsquerda = _secondScreen ? CurrentMatch.RedRoundsWin : CurrentMatch.BlueRoundsWin;
            var roundsDaDireita = _secondScreen ? CurrentMatch.BlueRoundsWin : CurrentMatch.RedRoundsWin;

            PreencherBolinhas(panelBolinhasEsquerda, roundsDaEsquerda);
            PreencherBolinhas(panelBolinhasDireita, roundsDaDireita);
        }

        /// <summary>
        /// Clears the panel and adds one 50-pixel yellow dot for each round won. With a count of 2
        /// the panel holds two dots. A count of zero or less leaves it empty, because the loop body
        /// never runs.
        /// </summary>
        private static void PreencherBolinhas(StackPanel painel, int quantidade)
        {
            painel.Children.Clear();
            for (var i = 0; i < quantidade; i++)
            {
                painel.Children.Add(new Ellipse
                {
                    Width = 50,
                    Height = 50,
                    Margin = new Thickness(6, 0, 6, 0),
                    Fill = PaletaDoPlacar.AmareloDestaque,
                    VerticalAlignment = VerticalAlignment.Center
                });
            }
        }

        /// <summary>
        /// Builds one row per round that has been played, taken from the match logs through
        /// ApresentacaoDoPlacar.RoundsDisputados. Each row shows "R" and the round number, the
        /// athlete's points in that round, a stretching gap, and a yellow dot if that round is in
        /// the athlete's list of rounds won.
        /// </summary>
        private void UpdateRoundIndicators()
        {
            if (CurrentMatch == null) return;

            // A null list of rounds won is treated as empty, so no row gets a dot for that
            // athlete.
            var blueWon = CurrentMatch.BlueRoundsWinList ?? new List<int>();
            var redWon = CurrentMatch.RedRoundsWinList ?? new List<int>();

            // The played rounds are computed once and shared by both sides' rows.
            var roundsDisputados = ApresentacaoDoPlacar.RoundsDisputados(CurrentMatch.MatchLogs);
            RenderizarLinhaDoPlacar(panelBlueRoundIndicators, true);
            RenderizarLinhaDoPlacar(panelRedRoundIndicators, false);

            void RenderizarLinhaDoPlacar(StackPanel panel, bool isBlueSide)
            {
                panel.Children.Clear();

                foreach (var round in roundsDisputados)
                {
                    var roundNumber = round.Round;
                    // Chooses the blue athlete's data when the panel's side and the screen agree.
                    // The blue panel on the main screen gives true (blue data), the blue panel on
                    // the second screen gives false (red data), and the red panel on the second
                    // screen gives true.
                    var mostraLadoEsquerdo = isBlueSide != _secondScreen;
                    var pontosDoAtleta = mostraLadoEsquerdo ? round.PontosAzul : round.PontosVermelho;

                    var ganhouORound = mostraLadoEsquerdo
                        ? blueWon.Contains(roundNumber)
                        : redWon.Contains(roundNumber);

                    // The fixed width of 360 gives the star column room to stretch, which pushes
                    // the dot in the last column to the right edge.
                    var row = new Grid
                    {
                        Margin = new Thickness(0, 6, 0, 6),
                        Width = 360
                    };
                    // R + Ponto + gap + Bolinha
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    // The star column is the gap: it absorbs whatever width the label, the points
                    // and the dot leave over.
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                    var roundText = new TextBlock
                    {
                        Text = $"R{roundNumber}",
                        FontSize = 64,
                        FontWeight = FontWeights.Bold,
                        Foreground = Brushes.White,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(0, 0, 80, 0)
                    };

                    var pontoText = new TextBlock
                    {
                        Text = pontosDoAtleta.ToString(),
                        FontSize = 60,
                        FontWeight = FontWeights.SemiBold,
                        Foreground = Brushes.White,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(0, 0, 0, 0)
                    };

                    // A dot is created only for a won round. Otherwise column 3 stays empty and
                    // the row keeps the same layout.
                    Ellipse? bolinha = null;

                    if (ganhouORound)
                    {
                        bolinha = new Ellipse
                        {
                            Width = 48,
                            Height = 48,
                            Fill = PaletaDoPlacar.AmareloDestaque,
                            VerticalAlignment = VerticalAlignment.Center
                        };
                    }

                    Grid.SetColumn(roundText, 0);
                    Grid.SetColumn(pontoText, 1);

                    if (bolinha is not null)
                        Grid.SetColumn(bolinha, 3);

                    row.Children.Add(roundText);
                    row.Children.Add(pontoText);

                    if (bolinha is not null)
                        row.Children.Add(bolinha);

                    panel.Children.Add(row);
                }
            }
        }

        /// <summary>
        /// Runs each change on the UI thread through Dispatcher.Invoke, which blocks the raising
        /// thread until the update finishes. The property name decides which parts are refreshed,
        /// and "currentMatch" acts as a refresh-all key for most branches. Any exception from the
        /// update is swallowed, so the caller never sees it.
        /// </summary>
        private void CurrentMatch_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    // Round label text always updates immediately
                    lblRoundText.Text = CurrentMatch.IsGoldenRound ? "GOLDEN ROUND" : "ROUND";

                    if (e.PropertyName == "currentMatch" || e.PropertyName == "CurrentRoundTimeString")
                        lblTime.Text = CurrentMatch.CurrentRoundTimeString;

                    if (e.PropertyName == "currentMatch"  || e.PropertyName == "CurrentKyeShiTimeString")
                        lblTime.Text = CurrentMatch.CurrentKyeShiTimeString;

                    // The handler reacts to the name "Winning", not to a property it reads
                    // directly, and recolors the point numbers from AthleteWinning.
                    if (e.PropertyName == "currentMatch" || e.PropertyName == "Winning")
                        AtualizarCorDosPontos();

                    // A change in score refreshes the numbers and the hit counts, then syncs the
                    // matrices without a reset, so the existing rows are kept.
                    if (e.PropertyName == "currentMatch" || e.PropertyName == "TotalBluePoints" || e.PropertyName == "TotalRedPoints")
                    {
                        UpdateMainPointsLabels();

                        var blueHits = CurrentMatch.BlueHits.Count(x => x == HitEnum.hit).ToString();
                        var redHits = CurrentMatch.RedHits.Count(x => x == HitEnum.hit).ToString();

                        lblBlueHitsPoints.Text = _secondScreen ? redHits : blueHits;
                        lblRedHitsPoints.Text = _secondScreen ? blueHits : redHits;

                        UpdatePointWindows();
                    }

                    if (e.PropertyName == "currentMatch" || e.PropertyName == "BlueGamJeom" || e.PropertyName == "RedGamJeom")
                    {
                        lblBlueGamjeom.Text = _secondScreen
                            ? CurrentMatch.RedGamJeom.ToString()
                            : CurrentMatch.BlueGamJeom.ToString();

                        lblRedGamjeom.Text = _secondScreen
                            ? CurrentMatch.BlueGamJeom.ToString()
                            : CurrentMatch.RedGamJeom.ToString();
                    }

                    if (e.PropertyName == "currentMatch" || e.PropertyName == "BlueName" || e.PropertyName == "RedName")
                    {
                        lblBlueName.Text = _secondScreen ? CurrentMatch.RedName : CurrentMatch.BlueName;
                        lblRedName.Text = _secondScreen ? CurrentMatch.BlueName : CurrentMatch.RedName;
                    }

                    if (e.PropertyName == "currentMatch" || e.PropertyName == "BlueSigla" || e.PropertyName == "RedSigla")
                    {
                        LoadFlagOrLogo(imgBlueFlag, _secondScreen ? CurrentMatch.RedSigla : CurrentMatch.BlueSigla, _secondScreen ? CurrentMatch.RedLogoAcademia : CurrentMatch.BlueLogoAcademia);
                        LoadFlagOrLogo(imgRedFlag, _secondScreen ? CurrentMatch.BlueSigla : CurrentMatch.RedSigla, _secondScreen ? CurrentMatch.BlueLogoAcademia : CurrentMatch.RedLogoAcademia);
                        AtualizarSiglas();
                    }

                    if (e.PropertyName == "currentMatch" || e.PropertyName == "CurrentRound")
                    {
                        lblRound.Text = CurrentMatch.CurrentRound.ToString();

                        // Only a real round change clears and rebuilds the matrices. The
                        // "currentMatch" key updates the round label but keeps the current rows.
                        if (e.PropertyName == "CurrentRound")
                            UpdatePointWindows(true);
                    }

                    // Once the match is finished, changes in rounds won are ignored here. The
                    // IsFinished branch redraws the dots itself, and the round rows are rebuilt
                    // only if they are already visible.
                    if (e.PropertyName == "BlueRoundsWin" || e.PropertyName == "RedRoundsWin")
                    {
                        if (!CurrentMatch.IsFinished)
                        {
                            AtualizarBolinhasDosRounds();
                            if (panelBlueRoundIndicators.Visibility == Visibility.Visible)
                                UpdateRoundIndicators();
                            UpdateMainPointsLabels();
                        }
                    }

                    // The dots are redrawn when IsFinished changes in either direction. The winner
                    // overlay is shown only when the match is finished and has a winner.
                    if (e.PropertyName == "IsFinished")
                    {
                        AtualizarBolinhasDosRounds();
                        if (CurrentMatch.IsFinished && CurrentMatch.AthleteWinner != AthleteWinnerEnum.None)
                        {
                            // An empty athlete name falls back to "BLUE" or "RED". The name shown
                            // belongs to the real winner, independent of screen side.
                            var winnerName = CurrentMatch.AthleteWinner == AthleteWinnerEnum.Blue
                                ? (!string.IsNullOrEmpty(CurrentMatch.BlueName) ? CurrentMatch.BlueName : "BLUE")
                                : (!string.IsNullOrEmpty(CurrentMatch.RedName) ? CurrentMatch.RedName : "RED");

                            var color = CurrentMatch.AthleteWinner == AthleteWinnerEnum.Blue
                                ? Color.FromRgb(0, 70, 200)
                                : Color.FromRgb(214, 0, 0);

                            var labelsWinner = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsWinner;
                            ShowWinner(labelsWinner.Vitory, winnerName, color, finish: true);
                        }
                    }

                    // The Status branch switches between the interval layout (round rows) and the
                    // scoring layout (matrices), then styles the timer box. It checks states in
                    // order: paused, rest, KyeShi, awaiting confirmation, then running. The first
                    // match wins, so a paused match is always shown as paused even if the other
                    // flags are also true.
                    if (e.PropertyName == "currentMatch" || e.PropertyName == "Status")
                    {
                        var mostraRodadas = ApresentacaoDoPlacar.MostraRoundsNoIntervalo(CurrentMatch);
                        panelBlueRoundIndicators.Visibility = mostraRodadas ? Visibility.Visible : Visibility.Collapsed;
                        panelRedRoundIndicators.Visibility = mostraRodadas ? Visibility.Visible : Visibility.Collapsed;
                        viewboxBluePoints.Visibility = Visibility.Visible;
                        viewboxRedPoints.Visibility = Visibility.Visible;
                        panelBluePointsMatrix.Visibility = mostraRodadas ? Visibility.Collapsed : Visibility.Visible;
                        panelRedPointsMatrix.Visibility = mostraRodadas ? Visibility.Collapsed : Visibility.Visible;
                        UpdateMainPointsLabels();

                        // The round rows are built only when they are about to be visible.
                        // Otherwise they are left as they are under a collapsed panel.
                        if (mostraRodadas)
                            UpdateRoundIndicators();

                        var labelsScore = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsScore;

                        AplicarPaletas();
                        AtualizarBolinhasDosRounds();

                        lblRotuloDescanso.Text = labelsScore.RestTime.ToUpper();
                        // Hidden, rather than Collapsed, keeps the rest label's space in the
                        // layout, so the timer does not move when the label appears.
                        lblRotuloDescanso.Visibility = CurrentMatch.IsRestTime ? Visibility.Visible : Visibility.Hidden;

                        // In the paused state the time text is also set again from the round time
                        // string, so the value frozen at the pause is what stays shown.
                        if (CurrentMatch.IsPaused)
                        {
                            lblTimeBorder.Background = Brushes.Black;
                            lblTimeBorder.BorderBrush = PaletaDoPlacar.AmareloDestaque;
                            lblTimeBorder.BorderThickness = new Thickness(5.0);
                            lblTime.Foreground = PaletaDoPlacar.AmareloDestaque;
                            lblPauseTextBorder.Background = PaletaDoPlacar.AmareloDestaque;
                            lblPauseText.Text = labelsScore.Timeout.ToUpper();
                            lblPauseText.Foreground = Brushes.Black;
                            lblTime.Text = CurrentMatch.CurrentRoundTimeString;
                        }
                        else if (CurrentMatch.IsRestTime)
                        {
                            lblTimeBorder.Background = Brushes.Black;
                            lblTimeBorder.BorderBrush = Brushes.Black;
                            lblTimeBorder.BorderThickness = new Thickness(5.0);
                            lblTime.Foreground = Brushes.White;
                            lblPauseTextBorder.Background = Brushes.Black;
                            lblPauseText.Text = "";
                            lblPauseText.Foreground = Brushes.White;
                        }
                        else if (CurrentMatch.IsKyeShi)
                        {
                            lblTimeBorder.Background = Brushes.Black;
                            lblTimeBorder.BorderBrush = PaletaDoPlacar.AmareloDestaque;
                            lblTimeBorder.BorderThickness = new Thickness(5.0);
                            lblTime.Foreground = PaletaDoPlacar.AmareloDestaque;
                            lblPauseTextBorder.Background = PaletaDoPlacar.AmareloDestaque;
                            // The KyeShi state uses this fixed text, while the pause, rest and
                            // awaiting states take their text from the current language's labels.
                            lblPauseText.Text = "DOCTOR";
                            lblPauseText.Foreground = Brushes.Black;
                        }
                        else if (CurrentMatch.IsAguardandoConfirmacao)
                        {
                            lblTimeBorder.Background = Brushes.Black;
                            lblTimeBorder.BorderBrush = PaletaDoPlacar.AmareloDestaque;
                            lblTimeBorder.BorderThickness = new Thickness(5.0);
                            lblTime.Foreground = PaletaDoPlacar.AmareloDestaque;
                            lblPauseTextBorder.Background = PaletaDoPlacar.AmareloDestaque;
                            lblPauseText.Text = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsDecisaoFinal.AguardandoDecisao.ToUpper();
                            lblPauseText.Foreground = Brushes.Black;
                        }
                        else
                        {
                            lblTimeBorder.Background = Brushes.Black;
                            lblTimeBorder.BorderBrush = PaletaDoPlacar.AmareloDestaque;
                            lblTimeBorder.BorderThickness = new Thickness(5.0);
                            lblTime.Foreground = Brushes.White;
                            lblPauseTextBorder.Background = Brushes.Black;
                            lblPauseText.Text = "";
                            lblPauseText.Foreground = Brushes.Black;
                        }
                    }

                    // A change in any single judge vote re-syncs both matrices without a reset, so
                    // earlier rows of the round keep their state.
                    if (e.PropertyName == "currentMatch"
                        || e.PropertyName == "JudgeBlueBody" || e.PropertyName == "JudgeBlueHead" || e.PropertyName == "JudgeBluePunch"
                        || e.PropertyName == "JudgeRedBody" || e.PropertyName == "JudgeRedHead" || e.PropertyName == "JudgeRedPunch")
                    {
                        UpdatePointWindows();
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies the named XAML panels into fields. UpdatePointWindows and UpdatePointMatrices
        /// return early while these fields are null, so this must run before the first render.
        /// </summary>
        private void InitializePointMatrices()
        {
            _bluePointsMatrix = panelBluePointsMatrix;
            _redPointsMatrix = panelRedPointsMatrix;
        }

        /// <summary>
        /// Loads the six indicator bitmaps once, from application pack resources, through
        /// LoadImage.
        /// </summary>
        private void LoadJudgeIndicatorImages()
        {
            _bluePunchIndicatorImage = LoadImage("Resources/Sensors/blue_punch.png");
            _redPunchIndicatorImage = LoadImage("Resources/Sensors/red_punch.png");
            _blueBodyIndicatorImage = LoadImage("Resources/Sensors/blue_body.png");
            _redBodyIndicatorImage = LoadImage("Resources/Sensors/red_body.png");
            _blueHeadIndicatorImage = LoadImage("Resources/Sensors/blue_head.png");
            _redHeadIndicatorImage = LoadImage("Resources/Sensors/red_head.png");
        }


        /// <summary>
        /// Syncs both matrices from the match and redraws them. With reset, both matrices are
        /// cleared and the hit lists are synced before anything else. In every call the votes for
        /// punch, body and head are then synced for each athlete, and the hit lists are synced
        /// again, in that order, before the panels are rebuilt.
        /// </summary>
        private void UpdatePointWindows(bool reset = false)
        {
            if (CurrentMatch == null || _bluePointsMatrix == null || _redPointsMatrix == null)
                return;

            // Reset is requested by UpdateUI and by a change of round, so each new round or match
            // starts its rows from the current hit list alone.
            if (reset)
            {
                _matrizAzul.Reiniciar();
                _matrizVermelha.Reiniciar();
                _matrizAzul.SincronizarPontos(CurrentMatch.BlueHits);
                _matrizVermelha.SincronizarPontos(CurrentMatch.RedHits);
            }

            // Each matrix gets its own athlete's votes, independent of screen side. Mirroring
            // happens only later, in UpdatePointMatrices.
            _matrizAzul.SincronizarVotos(HitEnum.punch, CurrentMatch.JudgeBluePunch);
            _matrizAzul.SincronizarVotos(HitEnum.body, CurrentMatch.JudgeBlueBody);
            _matrizAzul.SincronizarVotos(HitEnum.head, CurrentMatch.JudgeBlueHead);
            _matrizVermelha.SincronizarVotos(HitEnum.punch, CurrentMatch.JudgeRedPunch);
            _matrizVermelha.SincronizarVotos(HitEnum.body, CurrentMatch.JudgeRedBody);
            _matrizVermelha.SincronizarVotos(HitEnum.head, CurrentMatch.JudgeRedHead);
            _matrizAzul.SincronizarPontos(CurrentMatch.BlueHits);
            _matrizVermelha.SincronizarPontos(CurrentMatch.RedHits);

            UpdatePointMatrices();
        }

        /// <summary>
        /// Maps a row's hit type to the indicator picture for the given side. Any other hit type,
        /// including the turning variants and hit, gives null, and an Image with a null Source
        /// draws nothing.
        /// </summary>
        private ImageSource GetIndicatorImage(HitEnum hitType, bool isBlue)
        {
            return hitType switch
            {
                HitEnum.punch => isBlue ? _bluePunchIndicatorImage : _redPunchIndicatorImage,
                HitEnum.head => isBlue ? _blueHeadIndicatorImage : _redHeadIndicatorImage,
                HitEnum.body => isBlue ? _blueBodyIndicatorImage : _redBodyIndicatorImage,
                _ => null
            };
        }

        /// <summary>
        /// Draws each matrix into a panel. On the second screen the red rows go to the left panel
        /// with red pictures (isBlue false), so colors follow the athlete, not the panel.
        /// </summary>
        private void UpdatePointMatrices()
        {
            if (CurrentMatch == null || _bluePointsMatrix == null || _redPointsMatrix == null)
                return;

            if (_secondScreen)
            {
                RenderPointRows(_bluePointsMatrix, _matrizVermelha.Linhas, false);
                RenderPointRows(_redPointsMatrix, _matrizAzul.Linhas, true);
            }
            else
            {
                RenderPointRows(_bluePointsMatrix, _matrizAzul.Linhas, true);
                RenderPointRows(_redPointsMatrix, _matrizVermelha.Linhas, false);
            }
        }

        /// <summary>
        /// Throws away the panel's children and rebuilds one grid per row on each call. Nothing is
        /// reused between refreshes.
        /// </summary>
        private void RenderPointRows(StackPanel targetPanel, IReadOnlyList<LinhaDaMatrizDePontos> rows, bool isBlue)
        {
            targetPanel.Children.Clear();

            foreach (var row in rows)
            {
                targetPanel.Children.Add(CreatePointRowGrid(row, isBlue));
            }
        }

        /// <summary>
        /// Lays out three judge cells followed by one point cell, all auto-sized. Every cell uses
        /// the same picture, and only the cells' visibility differs.
        /// </summary>
        private Grid CreatePointRowGrid(LinhaDaMatrizDePontos row, bool isBlue)
        {
            var grid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 2)
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // A hit type without a picture still produces a row of four cells that are all empty.
            var source = GetIndicatorImage(row.Golpe, isBlue);
            grid.Children.Add(CreateJudgeCellImage(row, DeviceEnum.judge1, source, 0));
            grid.Children.Add(CreateJudgeCellImage(row, DeviceEnum.judge2, source, 1));
            grid.Children.Add(CreateJudgeCellImage(row, DeviceEnum.judge3, source, 2));
            grid.Children.Add(CreatePointCellImage(row, source, 3));

            return grid;
        }

        /// <summary>
        /// Shows the picture only if this judge voted for the row. Hidden, rather than Collapsed,
        /// keeps the 30-pixel cell and its margin, so the columns stay aligned across rows.
        /// </summary>
        private UIElement CreateJudgeCellImage(LinhaDaMatrizDePontos row, DeviceEnum judge, ImageSource source, int column)
        {
            var image = new Image
            {
                Width = 30,
                Height = 30,
                Stretch = Stretch.Uniform,
                Margin = new Thickness(0, 0, 2, 0),
                Source = source,
                Visibility = row.Juizes.Contains(judge) ? Visibility.Visible : Visibility.Hidden
            };
            Grid.SetColumn(image, column);
            return image;
        }

        /// <summary>
        /// Shows the picture in the last column only when the row scored a point. Like the judge
        /// cells, it is hidden rather than collapsed to keep alignment.
        /// </summary>
        private UIElement CreatePointCellImage(LinhaDaMatrizDePontos row, ImageSource source, int column)
        {
            var image = new Image
            {
                Width = 30,
                Height = 30,
                Stretch = Stretch.Uniform,
                Margin = new Thickness(0, 0, 0, 0),
                Source = source,
                Visibility = row.TemPonto ? Visibility.Visible : Visibility.Hidden
            };
            Grid.SetColumn(image, column);
            return image;
        }

        public void ScaleLabels(float scale)
        {
            _scale = scale;
        }

        /// <summary>
        /// Fills the result overlay and shows it. The flag or logo comes from AthleteWinner. If
        /// AthleteWinner is None, the color is matched against the exact blue and red RGB values
        /// the IsFinished branch passes. Unless finish is true on the second screen, the overlay
        /// hides itself after two seconds.
        /// </summary>
        private void ShowWinner(string criteriaVictory, string name, Color color, bool finish = false)
        {
            var labelsWinner = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsWinner;
            lblMatchResult.Text = $"MATCH {CurrentMatch.MatchNumber} RESULT";
            lblWinnerText.Text = labelsWinner.Winner;

            lblWinnerBlueRounds.Text = CurrentMatch.BlueRoundsWin.ToString();
            lblWinnerRedRounds.Text = CurrentMatch.RedRoundsWin.ToString();

            lblAthlete.Text = name;
            lblAthleteContainer.Background = new SolidColorBrush(color);

            // Flag lookup
            var sigla = string.Empty;
            // Stays null unless one of the branches below picks an athlete. LoadFlagOrLogo then
            // falls back to the code, and an empty code clears the flag.
            byte[]? logoBytes = null;
            
            // color is the winner color based mostly on physical lane
            if (CurrentMatch.AthleteWinner == AthleteWinnerEnum.Blue)
            {
                // When AthleteWinner is set, the real winner's code is used directly, with no
                // mirroring.
                sigla = CurrentMatch.BlueSigla;
                logoBytes = CurrentMatch.BlueLogoAcademia;
            }
            else if (CurrentMatch.AthleteWinner == AthleteWinnerEnum.Red)
            {
                sigla = CurrentMatch.RedSigla;
                logoBytes = CurrentMatch.RedLogoAcademia;
            }
            else
            {
                // Fallback if AthleteWinner is empty but color was provided
                if (color.R == 0 && color.G == 70 && color.B == 200) // Blue
                {
                    // In this fallback the color is read as a screen side, so the second screen
                    // swaps the athlete in the same way as the side labels.
                    sigla = _secondScreen ? CurrentMatch.RedSigla : CurrentMatch.BlueSigla;
                    logoBytes = _secondScreen ? CurrentMatch.RedLogoAcademia : CurrentMatch.BlueLogoAcademia;
                }
                else if (color.R == 214 && color.G == 0 && color.B == 0) // Red
                {
                    sigla = _secondScreen ? CurrentMatch.BlueSigla : CurrentMatch.RedSigla;
                    logoBytes = _secondScreen ? CurrentMatch.BlueLogoAcademia : CurrentMatch.RedLogoAcademia;
                }
            }

            LoadFlagOrLogo(imgWinnerFlag, sigla, logoBytes);
            panelWinner.Visibility = Visibility.Visible;

            // The condition reduces to "not finish, or not second screen". With finish on the
            // second screen the result stays up. With finish on the main screen, or when finish is
            // false, it hides after 2000 ms.
            if (!finish || (finish && !_secondScreen))
            {
                // The continuation of Task.Delay runs off the UI thread, so the hide is sent back
                // through Dispatcher.Invoke.
                Task.Delay(2000).ContinueWith((task) =>
                {
                    Dispatcher.Invoke(() => { panelWinner.Visibility = Visibility.Collapsed; });
                });
            }
        }


        /// <summary>
        /// Observer callback for frames from the serial connections. BeginInvoke queues the work on
        /// the UI thread without making the sending thread wait. A null frame matches no case in
        /// either switch, because ?. turns both switch values into null.
        /// </summary>
        public void Update(FrameRecept frameRecept)
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Unlike FlashSensorHardwareTest, this runs whether or not the hardware test
                    // panel is visible, and it has no case for the turning hit types.
                    switch (frameRecept?.Hit)
                    {
                        // A punch or body frame flashes the body sensor picture; there is no
                        // separate punch image.
                        case HitEnum.punch:
                        case HitEnum.body:
                            // Red frames use the red pictures. Any other side value, including
                            // None, uses the blue pictures.
                            FlashSensorImage(frameRecept.AthleteWinner == AthleteWinnerEnum.Red ? picRedBodyTest : picBlueBodyTest, 
                                           frameRecept.AthleteWinner == AthleteWinnerEnum.Red ? _redBodyGrayImage : _blueBodyGrayImage, 
                                           frameRecept.AthleteWinner == AthleteWinnerEnum.Red ? _redBodyImage : _blueBodyImage);
                            break;
                        case HitEnum.head:
                            FlashSensorImage(frameRecept.AthleteWinner == AthleteWinnerEnum.Red ? picRedHeadTest : picBlueHeadTest, 
                                           frameRecept.AthleteWinner == AthleteWinnerEnum.Red ? _redHeadGrayImage : _blueHeadGrayImage, 
                                           frameRecept.AthleteWinner == AthleteWinnerEnum.Red ? _redHeadImage : _blueHeadImage);
                            break;
                    }

                    // Judges 1, 2 and 3 map to the button rows of the same number. Any other
                    // device flashes no button.
                    switch (frameRecept?.Device)
                    {
                        // Button 1 is always flashed here, in the winner's color as in
                        // FlashJoystickHardwareTest.
                        case DeviceEnum.judge1:
                            FlashJoystickButton(1, 1, frameRecept.AthleteWinner == AthleteWinnerEnum.Red);
                            break;
                        case DeviceEnum.judge2:
                            FlashJoystickButton(2, 1, frameRecept.AthleteWinner == AthleteWinnerEnum.Red);
                            break;
                        case DeviceEnum.judge3:
                            FlashJoystickButton(3, 1, frameRecept.AthleteWinner == AthleteWinnerEnum.Red);
                            break;
                    }
                }));
            }
            catch { }
        }

        /// <summary>
        /// Shows the gray picture at once, then the color picture after 100 ms through a one-shot
        /// DispatcherTimer on the UI thread. The color picture then stays, so a sensor that has
        /// fired remains colored until LoadSensorImages puts the gray pictures back. A null
        /// argument, as before the images are loaded, does nothing.
        /// </summary>
        private void FlashSensorImage(Image? target, BitmapSource? grayImage, BitmapSource? colorImage)
        {
            if (target == null || grayImage == null || colorImage == null)
                return;

            // Start with gray
            target.Source = grayImage;

            // Switch to color after 100ms
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            // The timer stops itself on its first tick, so the switch to color happens once per
            // call.
            timer.Tick += (_, _) =>
            {
                timer.Stop();
                target.Source = colorImage;
            };
            timer.Start();
        }

        /// <summary>
        /// Reloads the sensor pictures, which also turns them all gray, and resets the buttons
        /// before showing the panel, so each test starts from a clean state. The reset button is
        /// offered only on the main screen.
        /// </summary>
        public void ShowHardwareTest()
        {
            LoadSensorImages();
            ResetJoystickButtons();
            panelHardwareTest.Visibility = Visibility.Visible;

            if (_secondScreen)
                bttnResetTest.Visibility = Visibility.Collapsed;
            else
                bttnResetTest.Visibility = Visibility.Visible;
        }

        public void HideHardwareTest()
        {
            panelHardwareTest.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the replay state for one side. The version is taken at entry, so any hide already
        /// scheduled by an earlier call is cancelled. Nenhuma hides at once. Aguardando shows the
        /// camera icon and stays until the next call. Aceito and Rejeitado show their icon and text
        /// for three seconds.
        /// </summary>
        public void ExibirReplay(SituacaoDoReplay situacao)
        {
            // Example: Aceito is shown at t=0 with version 5, then Aguardando arrives at t=1 with
            // version 6. The hide firing at t=3 sees 5 ≠ 6 and leaves the waiting panel up.
            var versao = ++_versaoDoReplay;

            if (situacao.Etapa == EtapaDoReplayEnum.Nenhuma)
            {
                panelReplay.Visibility = Visibility.Collapsed;
                return;
            }

            var ladoBlue = situacao.Lado == AthleteWinnerEnum.Blue;

            lblReplayLado.Text = ladoBlue ? "BLUE" : "RED";
            lblReplayLado.Foreground = new SolidColorBrush(
                ladoBlue
                    ? Color.FromRgb(0, 70, 200)
                    : Color.FromRgb(214, 0, 0));

            // Exactly one of the three icons is visible for each of the stages Aguardando, Aceito
            // and Rejeitado.
            iconeReplayCamera.Visibility = situacao.Etapa == EtapaDoReplayEnum.Aguardando
                ? Visibility.Visible
                : Visibility.Collapsed;

            iconeReplayAceito.Visibility = situacao.Etapa == EtapaDoReplayEnum.Aceito
                ? Visibility.Visible
                : Visibility.Collapsed;

            iconeReplayRejeitado.Visibility = situacao.Etapa == EtapaDoReplayEnum.Rejeitado
                ? Visibility.Visible
                : Visibility.Collapsed;

            // The text reads "REJECTED" for every stage except Aceito. It is hidden while waiting,
            // so only the two result stages show it.
            lblReplayResultado.Text = situacao.Etapa == EtapaDoReplayEnum.Aceito ? "ACCEPTED" : "REJECTED";
            lblReplayResultado.Visibility = situacao.Etapa == EtapaDoReplayEnum.Aguardando
                ? Visibility.Collapsed
                : Visibility.Visible;

            panelReplay.Visibility = Visibility.Visible;

            // A waiting replay is not given a timer. It stays on screen until ExibirReplay or
            // OcultarReplay is called again.
            if (situacao.Etapa == EtapaDoReplayEnum.Aguardando)
                return;

            // The delay continuation runs off the UI thread, so the version check and the hide are
            // queued through the Dispatcher.
            Task.Delay(TempoDoResultadoDoReplay).ContinueWith(_ =>
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (versao == _versaoDoReplay)
                        panelReplay.Visibility = Visibility.Collapsed;
                })));
        }

        /// <summary>
        /// Incrementing the version makes any pending delayed hide do nothing, and the panel is
        /// hidden right away.
        /// </summary>
        public void OcultarReplay()
        {
            _versaoDoReplay++;
            panelReplay.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Returns every sensor picture to gray and every joystick button to its rest color without
        /// leaving the test panel.
        /// </summary>
        private void bttnResetTest_Click(object sender, RoutedEventArgs e)
        {

            LoadSensorImages();
            ResetJoystickButtons();

        }
        /// <summary>
        /// Loads the four color sensor pictures, builds gray copies of them, and shows the gray
        /// copies. Any exception stops the sequence and is swallowed, so fields assigned before the
        /// failure keep their new values and the rest keep their old ones.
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

                picBlueBodyTest.Source = _blueBodyGrayImage;
                picRedBodyTest.Source = _redBodyGrayImage;
                picBlueHeadTest.Source = _blueHeadGrayImage;
                picRedHeadTest.Source = _redHeadGrayImage;
            }
            catch { }
        }

        private BitmapSource LoadImage(string path)
        {
            var uri = new Uri($"pack://application:,,,/{path}");
            return new BitmapImage(uri);
        }

        /// <summary>
        /// Copies the pixels out, replaces the three color channels with a weighted gray, and
        /// builds a new bitmap with the same size, DPI, format and palette. A null source gives
        /// null.
        /// </summary>
        private BitmapSource ConvertToGrayscale(BitmapSource source)
        {
            if (source == null) return null;

            // Compute stride: ceiling((width * bitsPerPixel) / 8)
            int stride = (source.PixelWidth * source.Format.BitsPerPixel + 7) / 8;
            // Stride example: a width of 100 at 32 bits per pixel gives (3200 + 7) / 8 = 400 bytes
            // per row, so a height of 50 needs 20,000 bytes.
            byte[] data = new byte[stride * source.PixelHeight];
            source.CopyPixels(data, stride, 0);

            // Assumes 4 bytes per pixel in B,G,R,A order; alpha at i+3 is left as is. Weights
            // 0.114/0.587/0.299 go to blue/green/red, so pure blue (255,0,0 in BGRA) gives
            // gray 29.
            for (int i = 0; i < data.Length; i += 4)
            {
                // The weighted sum is at most 255, because the weights add up to 1. The cast to
                // byte truncates, so a sum of 149.7 becomes 149.
                byte gray = (byte)(data[i] * 0.114 + data[i + 1] * 0.587 + data[i + 2] * 0.299);
                data[i] = gray;
                data[i + 1] = gray;
                data[i + 2] = gray;
            }

            // The same stride is passed back, so the new bitmap reads the modified buffer with the
            // same row layout it was copied with.
            return BitmapSource.Create(
                source.PixelWidth,
                source.PixelHeight,
                source.DpiX,
                source.DpiY,
                source.Format,
                source.Palette,
                data,
                stride);
        }

        /// <summary>
        /// Finds the ellipse by its generated name, paints it pure red or pure blue for 200 ms,
        /// then puts back the brush it had before. Judge 2, button 3, red gives "btnRedJoy2_3". If
        /// no element has that name, nothing happens, and any exception is swallowed.
        /// </summary>
        private async void FlashJoystickButton(int judgeNumber, int buttonNumber, bool isRed)
        {
            try
            {
                string buttonName = isRed ? $"btnRedJoy{judgeNumber}_{buttonNumber}" : $"btnBlueJoy{judgeNumber}_{buttonNumber}";
                // FindName resolves names registered in this control's XAML scope. as returns null
                // if the element is not an Ellipse.
                var ellipse = this.FindName(buttonName) as Ellipse;
                if (ellipse != null)
                {
                    // The brush in use at the start of the flash is captured and restored, so a
                    // button keeps its earlier color after each flash.
                    var originalBrush = ellipse.Fill;
                    var flashBrush = isRed ? 
                        new SolidColorBrush(Color.FromRgb(255, 0, 0)) : 
                        new SolidColorBrush(Color.FromRgb(0, 0, 255));

                    ellipse.Fill = flashBrush;
                    // Called from Dispatcher work, the continuation after this await resumes on
                    // the UI thread, where changing Fill is allowed.
                    await Task.Delay(200);
                    ellipse.Fill = originalBrush;
                }
            }
            catch { }
        }

        /// <summary>
        /// Flashes the button for a judge and a hit type, but only while the hardware test panel is
        /// visible. Judges map to rows 1 to 3. Punch maps to button 1, body and turning body to
        /// button 2, and head and turning head to button 3. Example: judge 3, turning head, red
        /// gives btnRedJoy3_3.
        /// </summary>
        public void FlashJoystickHardwareTest(DeviceEnum juiz, HitEnum golpe, AthleteWinnerEnum atleta)
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Só animar se panel de hardware test estiver visível
                    if (panelHardwareTest.Visibility != Visibility.Visible)
                        return;

                    // Determinar número do juiz (1, 2 ou 3)
                    int juiz_num = juiz switch
                    {
                        DeviceEnum.judge1 => 1,
                        DeviceEnum.judge2 => 2,
                        DeviceEnum.judge3 => 3,
                        _ => 0
                    };

                    // Devices other than the three judges are ignored here.
                    if (juiz_num == 0) return;

                    // Determinar número do golpe (1=Punch, 2=Body, 3=Head)
                    int golpe_num = golpe switch
                    {
                        HitEnum.punch => 1,
                        HitEnum.body => 2,
                        HitEnum.turningBody => 2,
                        HitEnum.head => 3,
                        HitEnum.turningHead => 3,
                        _ => 0
                    };

                    if (golpe_num == 0) return;

                    // Determinar cor (vermelho=true, azul=false)
                    bool isRed = atleta == AthleteWinnerEnum.Red;

                    // Any side other than Red flashes the blue button.
                    FlashJoystickButton(juiz_num, golpe_num, isRed);
                }));
            }
            catch { }
        }

        /// <summary>
        /// Flashes the body or head sensor picture for a side, but only while the hardware test
        /// panel is visible. Turning hits share the picture of their plain hit type.
        /// </summary>
        public void FlashSensorHardwareTest(AthleteWinnerEnum atleta, HitEnum golpe)
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Só animar se panel de hardware test estiver visível
                    if (panelHardwareTest.Visibility != Visibility.Visible)
                        return;

                    bool isRed = atleta == AthleteWinnerEnum.Red;

                    // Punch and any other hit type have no case here, so they flash nothing,
                    // unlike Update, which maps punch to the body picture.
                    switch (golpe)
                    {
                        case HitEnum.body:
                        case HitEnum.turningBody:
                            FlashSensorImage(isRed ? picRedBodyTest : picBlueBodyTest,
                                           isRed ? _redBodyGrayImage : _blueBodyGrayImage,
                                           isRed ? _redBodyImage : _blueBodyImage);
                            break;
                        case HitEnum.head:
                        case HitEnum.turningHead:
                            FlashSensorImage(isRed ? picRedHeadTest : picBlueHeadTest,
                                           isRed ? _redHeadGrayImage : _blueHeadGrayImage,
                                           isRed ? _redHeadImage : _blueHeadImage);
                            break;
                    }
                }));
            }
            catch { }
        }

        /// <summary>
        /// Paints all 18 buttons (3 judges × 3 buttons × 2 colors) with one shared dark gray brush.
        /// Names that resolve to no ellipse are skipped.
        /// </summary>
        private void ResetJoystickButtons()
        {
            try
            {
                // The brush is created once and shared by every button. Each flash swaps in a new
                // brush and then restores this one.
                var grayBrush = new SolidColorBrush(Color.FromRgb(51, 51, 51));
                
                // Reset all 18 joystick buttons to gray
                for (int juiz = 1; juiz <= 3; juiz++)
                {
                    for (int golpe = 1; golpe <= 3; golpe++)
                    {
                        string redButtonName = $"btnRedJoy{juiz}_{golpe}";
                        string blueButtonName = $"btnBlueJoy{juiz}_{golpe}";

                        var redEllipse = this.FindName(redButtonName) as Ellipse;
                        var blueEllipse = this.FindName(blueButtonName) as Ellipse;

                        if (redEllipse != null)
                            redEllipse.Fill = grayBrush;
                        if (blueEllipse != null)
                            blueEllipse.Fill = grayBrush;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Undoes the constructor's subscriptions, to the match's PropertyChanged and to the five
        /// serial connections. Until this runs, the match and the connections keep calling into
        /// this control. It uses the current match, so it expects SetCurrentMatch to have run.
        /// </summary>
        public void CleanUp()
        {
            CurrentMatch.PropertyChanged -= CurrentMatch_PropertyChanged;
            SerialConnection.GetInstance(0).Detach(this);
            SerialConnection.GetInstance(1).Detach(this);
            SerialConnection.GetInstance(2).Detach(this);
            SerialConnection.GetInstance(3).Detach(this);
            SerialConnection.GetInstance(4).Detach(this);
        }
    }
}
