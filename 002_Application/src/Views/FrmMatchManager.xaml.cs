using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Domain.Entities;
using Domain.Enums;
using Domain.Rules;
using CrossCutting.Settings;
using CrossCutting.Settings.Labels.Interfaces;
using Service.Wt;

namespace Application.Views
{
    /// <summary>
    /// Gerenciador de lutas com sistema de configurações
    /// Integração com países do CountryFlagService
    /// </summary>
    public partial class FrmMatchManager : Window
    {
        private const string VictoryPointsLabel = "Points";
        private const string VictoryRoundsLabel = "Rounds";

        // Cache de países usando o CountryFlagService
        private static List<CountryFlagItem> _paisesEmCache = null;

        private List<CountryFlagItem> _countries = new List<CountryFlagItem>();
        private int? _selectedFightId = null; // Armazena o ID da luta selecionada
        private byte[] _blueLogoAcademia = null;
        private byte[] _redLogoAcademia = null;

        public CurrentMatch CurrentMatch { get; set; }

        /// <summary>
        /// Countries are loaded before the rules and the athlete names are set last, because
        /// default names are written only into fields that are still empty.
        /// </summary>
        public FrmMatchManager()
        {
            InitializeComponent();
            InitializeCountries();
            InitializeRules();
            ConfiguraLabels();
            InitializeAthleteNames();
        }

        /// <summary>
        /// Obtém países do CountryFlagService (com cache estático)
        /// </summary>
        private static List<CountryFlagItem> ObterPaises()
        {
            // The list is loaded once and shared by every instance of this window. Both combo
            // boxes point at the same item objects.
            if (_paisesEmCache == null)
            {
                _paisesEmCache = Application.Services.CountryFlagService.GetAllCountries()
                    .Select(pais => new CountryFlagItem
                    {
                        CountryName = pais.CountryName,
                        Code = pais.Code,
                        FlagFileName = pais.FlagFileName
                    })
                    .ToList();
            }

            return _paisesEmCache;
        }

        /// <summary>
        /// Inicializa dados dos países a partir do CountryFlagService
        /// </summary>
        private void InitializeCountries()
        {
            _countries = ObterPaises();

            // Configura o ComboBox das siglas azul e vermelha com os países carregados
            cbxSiglaAzul.ItemsSource = _countries;
            cbxSiglaVermelho.ItemsSource = _countries;

            // Define valores padrão (Brasil como padrão)
            var defaultCountry = _countries.FirstOrDefault(c => c.Code == "BRA");
            // Brazil is the default for both corners when present. Otherwise the first country is
            // used, and with an empty list nothing is selected.
            if (defaultCountry != null)
            {
                cbxSiglaAzul.SelectedItem = defaultCountry;
                cbxSiglaVermelho.SelectedItem = defaultCountry;
            }
            else if (_countries.Any())
            {
                // Se Brasil não encontrado, usa o primeiro país disponível
                cbxSiglaAzul.SelectedIndex = 0;
                cbxSiglaVermelho.SelectedIndex = 0;
            }
        }

        public void InitializeRules()
        {
            PreencherConfiguracao(GlobalRules.GetInstance().GeneralConfiguration);
        }

        private void PreencherConfiguracao(MatchConfiguration configuracao)
        {
            // Criteria that are not known here are shown as Rounds.
            cbxVictoryBy.Text = configuracao.VictoryCriteria switch
            {
                VictoryCriteriaEnum.Points => VictoryPointsLabel,
                VictoryCriteriaEnum.Rounds => VictoryRoundsLabel,
                _ => VictoryRoundsLabel,
            };

            cbxRounds.Text = configuracao.Rounds.ToString();
            txtRoundTimeMinutes.Text = configuracao.RoundTime.Minute.ToString("00");
            txtRoundTimeSeconds.Text = configuracao.RoundTime.Second.ToString("00");
            txtKyeShiTimeMinutes.Text = configuracao.KyeShiTime.Minute.ToString("00");
            txtKyeShiTimeSeconds.Text = configuracao.KyeShiTime.Second.ToString("00");
            txtRestTimeMinutes.Text = configuracao.RestTime.Minute.ToString("00");
            txtRestTimeSeconds.Text = configuracao.RestTime.Second.ToString("00");
            txtGoldenRoundMinutes.Text = configuracao.GoldenRoundTime.Minute.ToString("00");
            txtGoldenRoundSeconds.Text = configuracao.GoldenRoundTime.Second.ToString("00");
            // The "00" format pads single digits: 5 is shown as "05", while 120 stays "120".
            txtDifferentialScore.Text = configuracao.DifferentialScore.ToString("00");
            txtMaxGamJeom.Text = configuracao.MaxGamJeom.ToString("00");
            txtGamJeomLateSeconds.Text = configuracao.GamJeomLateSeconds.ToString();
            // The stored quota is normalized before display, so the field shows the value that a
            // save would write back.
            txtCotaDeVideo.Text = ReplayDeVideo.NormalizarCota(configuracao.CotaDeVideo).ToString();
            txtBodyLevel.Text = configuracao.BodyLevel.ToString();
            txtHeadLevel.Text = configuracao.HeadLevel.ToString();

            AtualizarDisponibilidadePorCriterio();
        }

        /// <summary>
        /// Atualiza todos os labels da interface com localização
        /// </summary>
        public void ConfiguraLabels()
        {
            ILabelsMatchManager labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsMatchManager;

            lblRound.Text = labels.Rounds;
            lblRoundTime.Text = labels.RoundTime;
            lblKyeShiTime.Text = labels.KyeShiTime;
            lblRestTime.Text = labels.RestTime;
            lblGoldenRound.Text = labels.GoldenRoundTime;
            lblDifferentialScore.Text = labels.DifferentialScore;
            lblMaxGamJeom.Text = labels.MaxGamJeom;
            lblCotaDeVideo.Text = labels.CotaDeVideo;
            lblVictoryBy.Text = labels.VictoryBy;
            lblBodyLevel.Text = labels.BodyLevel;
            lblHeadLevel.Text = labels.HeadLevel;
            lblMatchNumber.Text = labels.lblMatchNumber;
            lblBlueAthlete.Text = labels.BlueAthlete;
            lblRedAthlete.Text = labels.RedAthlete;
            lblBlueSigla.Text = labels.BlueSigla;
            lblRedSigla.Text = labels.RedSigla;
            bttnSave.Content = labels.Save;
            btnManageFights.Content = labels.ManageFights;
            btnCarregarOvr.Content = SeletorLutaOvr.Labels.BotaoCarregar;
        }

        /// <summary>
        /// Evento de mudança de seleção do país azul (sem efeitos visuais)
        /// </summary>
        private void CbxSiglaAzul_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Evento de mudança de seleção do país vermelho (sem efeitos visuais)
        /// </summary>
        private void CbxSiglaVermelho_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Evento de preview do mouse para o ComboBox Azul
        /// </summary>
        private void CbxSiglaAzul_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Evita que a seleção de texto interfira na abertura da lista
            if (sender is ComboBox combo)
            {
                // The first click opens the list and is marked handled, so it does not fall
                // through to the combo box's own handling. A click while the list is already open
                // passes through normally.
                if (!combo.IsDropDownOpen)
                {
                    combo.IsDropDownOpen = true;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Evento de preview do mouse para o ComboBox Vermelho
        /// </summary>
        private void CbxSiglaVermelho_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Evita que a seleção de texto interfira na abertura da lista
            if (sender is ComboBox combo)
            {
                // The first click opens the list and is marked handled, so it does not fall
                // through to the combo box's own handling. A click while the list is already open
                // passes through normally.
                if (!combo.IsDropDownOpen)
                {
                    combo.IsDropDownOpen = true;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Inicializa os nomes dos atletas com valores padrão
        /// </summary>
        private void InitializeAthleteNames()
        {
            var labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsMatchManager;

            // Define os nomes padrão dos atletas apenas se não tiverem valor
            if (string.IsNullOrEmpty(txtBlueName.Text))
            {
                txtBlueName.Text = labels.Blue;
            }

            if (string.IsNullOrEmpty(txtRedName.Text))
            {
                txtRedName.Text = labels.Red;
            }
        }

        private void CbxVictoryBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while the XAML is still loading, before the named controls
            // are assigned.
            if (cbxVictoryBy == null || cbxRounds == null)
            {
                return;
            }

            // Victory by rounds always uses three rounds. The rounds box is disabled in that mode,
            // so the value cannot be changed afterwards. The selected item is read because Text
            // still holds the previous choice during SelectionChanged.
            if ((cbxVictoryBy.SelectedItem as ComboBoxItem)?.Content as string == VictoryRoundsLabel)
            {
                cbxRounds.Text = "3";
            }

            AtualizarDisponibilidadePorCriterio();
        }

        private void AtualizarDisponibilidadePorCriterio()
        {
            // Any selection other than the rounds item counts as victory by points. This matches
            // the fallback to Points when the configuration is built.
            bool vitoriaPorPontos = (cbxVictoryBy.SelectedItem as ComboBoxItem)?.Content as string != VictoryRoundsLabel;

            cbxRounds.IsEnabled = vitoriaPorPontos;
            txtGoldenRoundMinutes.IsEnabled = vitoriaPorPontos;
            txtGoldenRoundSeconds.IsEnabled = vitoriaPorPontos;
        }

        private MatchConfiguration MontarConfiguracaoDaTela()
        {
            // Each field goes through Convert.ToInt32, so text that is empty or not a number
            // throws FormatException and an out-of-range value throws OverflowException. A
            // negative minute or second count added to new DateTime() throws
            // ArgumentOutOfRangeException. ConfiguracaoBaseParaOvr and BttnSave_Click catch
            // exactly these three.
            // Times are kept as a time of day on the base date: 2 and 30 become 00:02:30, and
            // PreencherConfiguracao reads them back through Minute and Second only.
            return new MatchConfiguration
            {
                Rounds = Convert.ToInt32(cbxRounds.Text),
                RoundTime = new DateTime().AddMinutes(Convert.ToInt32(txtRoundTimeMinutes.Text)).AddSeconds(Convert.ToInt32(txtRoundTimeSeconds.Text)),
                KyeShiTime = new DateTime().AddMinutes(Convert.ToInt32(txtKyeShiTimeMinutes.Text)).AddSeconds(Convert.ToInt32(txtKyeShiTimeSeconds.Text)),
                RestTime = new DateTime().AddMinutes(Convert.ToInt32(txtRestTimeMinutes.Text)).AddSeconds(Convert.ToInt32(txtRestTimeSeconds.Text)),
                GoldenRoundTime = new DateTime().AddMinutes(Convert.ToInt32(txtGoldenRoundMinutes.Text)).AddSeconds(Convert.ToInt32(txtGoldenRoundSeconds.Text)),
                DifferentialScore = Convert.ToInt32(txtDifferentialScore.Text),
                MaxGamJeom = Convert.ToInt32(txtMaxGamJeom.Text),
                GamJeomLateSeconds = Convert.ToInt32(txtGamJeomLateSeconds.Text),
                GamJeomLatePoints = 2,
                CotaDeVideo = LerCotaDeVideo(),
                VictoryCriteria = cbxVictoryBy.Text switch
                {
                    VictoryPointsLabel => VictoryCriteriaEnum.Points,
                    VictoryRoundsLabel => VictoryCriteriaEnum.Rounds,
                    _ => VictoryCriteriaEnum.Points,
                },
                BodyLevel = Convert.ToInt32(txtBodyLevel.Text),
                HeadLevel = Convert.ToInt32(txtHeadLevel.Text)
            };
        }

        /// <summary>
        /// Loading a fight from the external source should not fail just because the form holds
        /// text that cannot be parsed. In that case the global configuration becomes the base that
        /// the loaded values are applied over.
        /// </summary>
        private MatchConfiguration ConfiguracaoBaseParaOvr()
        {
            try
            {
                return MontarConfiguracaoDaTela();
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentOutOfRangeException)
            {
                return GlobalRules.GetInstance().GeneralConfiguration;
            }
        }

        private async void BtnCarregarOvr_Click(object sender, RoutedEventArgs e)
        {
            // A null load means nothing was chosen, and the form stays unchanged.
            var carga = await SeletorLutaOvr.SelecionarAsync(this, btnCarregarOvr, null);
            if (carga == null)
            {
                return;
            }

            // The configuration is filled in before the fight. PreencherConfiguracao also resets
            // which controls are enabled for the victory criterion.
            var configuracao = CargaDeLutaWt.AplicarConfiguracao(carga.Ovr.Configuracao, ConfiguracaoBaseParaOvr());
            PreencherConfiguracao(configuracao);
            PreencherLuta(carga.Luta);

            var labels = SeletorLutaOvr.Labels;
            MessageBox.Show(this,
                SeletorLutaOvr.DescreverCarga(carga.Ovr),
                labels.TituloMensagem,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        private void BttnSave_Click(object sender, RoutedEventArgs e)
        {
            // Cria configuração com base nos valores atuais da tela, sem sobrescrever configurações existentes
            MatchConfiguration newConfiguration;
            try
            {
                newConfiguration = MontarConfiguracaoDaTela();
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentOutOfRangeException)
            {
                // A field left empty or not a number keeps the window open to be corrected.
                MessageBox.Show(this, ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Atualiza a configuração global com os novos valores específicos
            var GlobalConfig = GlobalRules.GetInstance().GeneralConfiguration;
            // The shared global configuration is changed in memory here, even if the database save
            // below does not complete.
            GlobalConfig.Rounds = newConfiguration.Rounds;
            GlobalConfig.RoundTime = newConfiguration.RoundTime;
            GlobalConfig.KyeShiTime = newConfiguration.KyeShiTime;
            GlobalConfig.RestTime = newConfiguration.RestTime;
            GlobalConfig.GoldenRoundTime = newConfiguration.GoldenRoundTime;
            GlobalConfig.DifferentialScore = newConfiguration.DifferentialScore;
            GlobalConfig.MaxGamJeom = newConfiguration.MaxGamJeom;
            GlobalConfig.GamJeomLateSeconds = newConfiguration.GamJeomLateSeconds;
            GlobalConfig.GamJeomLatePoints = newConfiguration.GamJeomLatePoints;
            GlobalConfig.CotaDeVideo = newConfiguration.CotaDeVideo;
            GlobalConfig.BodyLevel = newConfiguration.BodyLevel;
            GlobalConfig.HeadLevel = newConfiguration.HeadLevel;
            GlobalConfig.VictoryCriteria = newConfiguration.VictoryCriteria;

            // The bout is built from the values on screen, not from GlobalConfig.
            // GetOrCreateFightId runs here, before the settings save below, and it can insert a
            // Fight row.
            CurrentMatch = new CurrentMatch(newConfiguration)
            {
                IsConfigured = true,
                BlueName = txtBlueName.Text,
                RedName = txtRedName.Text,
                //esse objeto vem do combobox de seleção de país
                BlueSigla = (cbxSiglaAzul.SelectedItem as CountryFlagItem)?.Code ?? "",
                RedSigla = (cbxSiglaVermelho.SelectedItem as CountryFlagItem)?.Code ?? "",
                BlueLogoAcademia = _blueLogoAcademia,
                RedLogoAcademia = _redLogoAcademia,
                MatchNumber = !string.IsNullOrEmpty(txtMatchNumber.Text) ? txtMatchNumber.Text.PadLeft(3, '0') : "001", // Definir número da luta
                FightId = GetOrCreateFightId(), // Definir ID da luta
                MatchStatus = MatchStatusEnum.NotInitialized // Definir como não iniciada
            };

            // Salva as configurações modificadas no banco de dados
            try
            {
                using (var context = new Data.BaseContext())
                {
                    // Only the first GlobalRules row is updated, together with its configuration.
                    // When there is no row or it has no configuration, nothing is changed and
                    // SaveChanges has nothing to write.
                    var existingGlobalRules = context.GlobalRules.Include(x => x.MatchConfiguration).FirstOrDefault();
                    
                    if (existingGlobalRules != null && existingGlobalRules.MatchConfiguration != null)
                    {
                        // Atualiza a configuração existente com os novos valores
                        existingGlobalRules.MatchConfiguration.DifferentialScore = newConfiguration.DifferentialScore;
                        existingGlobalRules.MatchConfiguration.MaxGamJeom = newConfiguration.MaxGamJeom;
                        existingGlobalRules.MatchConfiguration.GamJeomLateSeconds = newConfiguration.GamJeomLateSeconds;
                        // The late GamJeom penalty is always stored as 2 points, matching the
                        // value MontarConfiguracaoDaTela sets.
                        existingGlobalRules.MatchConfiguration.GamJeomLatePoints = 2;
                        existingGlobalRules.MatchConfiguration.CotaDeVideo = newConfiguration.CotaDeVideo;
                        existingGlobalRules.MatchConfiguration.Rounds = newConfiguration.Rounds;
                        existingGlobalRules.MatchConfiguration.RoundTime = newConfiguration.RoundTime;
                        existingGlobalRules.MatchConfiguration.KyeShiTime = newConfiguration.KyeShiTime;
                        existingGlobalRules.MatchConfiguration.RestTime = newConfiguration.RestTime;
                        existingGlobalRules.MatchConfiguration.GoldenRoundTime = newConfiguration.GoldenRoundTime;
                        existingGlobalRules.MatchConfiguration.BodyLevel = newConfiguration.BodyLevel;
                        existingGlobalRules.MatchConfiguration.HeadLevel = newConfiguration.HeadLevel;
                        existingGlobalRules.MatchConfiguration.VictoryCriteria = newConfiguration.VictoryCriteria;
                    }
                    
                    context.SaveChanges();
                }
            }
            catch (Exception)
            {
                // Erro ignorado para não interromper o fluxo
            }

            // Fecha a janela com resultado OK para que o processo continue
            this.DialogResult = true;
            this.Close();
        }

        public void BtnManageFights_Click(object sender, RoutedEventArgs e)
        {
            var fightManager = new FrmFightManager();
            fightManager.IsSelectionMode = true;

            if (fightManager.ShowDialog() == true)
            {
                var selectedFight = fightManager.SelectedFight;
                if (selectedFight != null)
                {
                    PreencherLuta(selectedFight);
                }
            }
        }

        private void PreencherLuta(Fight luta)
        {
            txtBlueName.Text = luta.BlueAthleteName;
            txtRedName.Text = luta.RedAthleteName;
            // Keeping this Id makes GetOrCreateFightId reuse the chosen fight instead of searching
            // for or inserting one.
            _selectedFightId = luta.Id;
            _blueLogoAcademia = luta.BlueLogoAcademia;
            _redLogoAcademia = luta.RedLogoAcademia;

            // Matching ignores case. Items are taken from _countries, so the selected item is the
            // same instance held by the combo box. A code with no match leaves the previous
            // selection in place.
            var pais_blue = _countries.FirstOrDefault(c => c.Code.Equals(luta.BlueSigla, StringComparison.OrdinalIgnoreCase));
            var pais_red = _countries.FirstOrDefault(c => c.Code.Equals(luta.RedSigla, StringComparison.OrdinalIgnoreCase));

            if (pais_blue != null)
            {
                cbxSiglaAzul.SelectedItem = pais_blue;
            }

            if (pais_red != null)
            {
                cbxSiglaVermelho.SelectedItem = pais_red;
            }

            // The match number is copied unpadded. Padding happens only when the bout is saved.
            txtMatchNumber.Text = luta.MatchNumber;
        }

        /// <summary>
        /// Once a fight has been picked or created, its Id is reused for the life of this window.
        /// Otherwise an active fight with the same padded number and both athlete names is looked
        /// up, and a new active fight is inserted only when none matches.
        /// </summary>
        private int? GetOrCreateFightId()
        {
            if (_selectedFightId.HasValue)
                return _selectedFightId;

            var matchNumber = !string.IsNullOrEmpty(txtMatchNumber.Text) ? txtMatchNumber.Text.PadLeft(3, '0') : "001";

            using (var context = new Data.BaseContext())
            {
                var fight = context.Fights.FirstOrDefault(f => f.IsActive && f.MatchNumber == matchNumber && f.BlueAthleteName == txtBlueName.Text && f.RedAthleteName == txtRedName.Text);
                if (fight != null)
                {
                    _selectedFightId = fight.Id;
                    return _selectedFightId;
                }

                var newFight = new Fight
                {
                    MatchNumber = matchNumber,
                    BlueAthleteName = txtBlueName.Text,
                    RedAthleteName = txtRedName.Text,
                    BlueSigla = (cbxSiglaAzul.SelectedItem as CountryFlagItem)?.Code ?? "",
                    RedSigla = (cbxSiglaVermelho.SelectedItem as CountryFlagItem)?.Code ?? "",
                    CreatedAt = DateTime.Now,
                    IsActive = true
                };

                context.Fights.Add(newFight);
                context.SaveChanges();
                _selectedFightId = newFight.Id;
                return _selectedFightId;
            }
        }

        /// <summary>
        /// Text that cannot be parsed gives a quota of 1. Parsed values go through the same
        /// normalization used when the quota is displayed.
        /// </summary>
        private int LerCotaDeVideo()
        {
            if (!int.TryParse(txtCotaDeVideo.Text, out var cota))
            {
                return 1;
            }

            return ReplayDeVideo.NormalizarCota(cota);
        }
    }
}
