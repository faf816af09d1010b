/*
 * Shows a fight's event log in a grid, with an optional identification line. Before the list is
 * bound, each MatchLog gets its PointsAdded value from the difference between running totals. This
 * changes the caller's objects. The constructor then sets localized column headers and hooks a
 * LoadingRow handler that colors the athlete cell of each row for the blue or red side.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Domain.Entities;
using Domain.Enums;
using CrossCutting.Settings;
using CrossCutting.Settings.Labels.Interfaces;
using System.Windows.Controls;
using System.Windows.Media;

namespace Application.Views
{
    public partial class FrmMatchLog : Window
    {
        /// <summary>
        /// Opens the log with no identification line.
        /// </summary>
        public FrmMatchLog(List<MatchLog> matchLogs)
            : this(matchLogs, identificacaoLuta: null)
        {
        }

        public FrmMatchLog(List<MatchLog> matchLogs, string? identificacaoLuta)
        {
            InitializeComponent();
            // The list must be in event order, because each entry's points are measured against
            // the entry before it.
            CalculatePointsAdded(matchLogs!);
            dgLogs.ItemsSource = matchLogs;

            // A blank or whitespace identification leaves the text block at the visibility set in
            // XAML.
            if (!string.IsNullOrWhiteSpace(identificacaoLuta))
            {
                txtIdentificacaoLuta.Text = identificacaoLuta;
                txtIdentificacaoLuta.Visibility = Visibility.Visible;
            }

            ConfiguraLabels();
            ColorirDataGrid();
        }

        /// <summary>
        /// Escape closes the window.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// The first entry is compared against zero totals. For example, blue totals of 3 then 5,
        /// with the second event credited to Blue, give PointsAdded 3 and then 2. A total that
        /// drops from 5 to 4 gives -1.
        /// </summary>
        private void CalculatePointsAdded(List<MatchLog> matchLogs)
        {
            int prevBluePoints = 0;
            int prevRedPoints = 0;

            foreach (var log in matchLogs)
            {
                int currentBluePoints = log.TotalBluePoints;
                int currentRedPoints = log.TotalRedPoints;

                // Se o evento ganhou para o azul, calcula os pontos do azul; se vermelho, calcula os pontos do vermelho.
                if (log.Athlete == AthleteWinnerEnum.Blue)
                {
                    log.PointsAdded = currentBluePoints - prevBluePoints;
                }
                else if (log.Athlete == AthleteWinnerEnum.Red)
                {
                    log.PointsAdded = currentRedPoints - prevRedPoints;
                }
                else
                {
                    // Events credited to neither side show 0, even if a total changed.
                    log.PointsAdded = 0;
                }

                // Atualiza os valores para a próxima iteração
                prevBluePoints = currentBluePoints;
                prevRedPoints = currentRedPoints;
            }
        }

        private void ColorirDataGrid()
        {
            // LoadingRow fires whenever a row container is prepared for an item, so the color
            // follows the item shown in that row.
            dgLogs.LoadingRow += (sender, e) =>
            {
                if (e.Row.Item is MatchLog matchLog)
                {
                    // The content element's parent is the DataGridCell, so the color applies to
                    // the whole cell. It is null when the cell's content has not been generated.
                    var athleteCell = colAtleta.GetCellContent(e.Row)?.Parent as DataGridCell;
                    if (athleteCell != null)
                    {
                        if (matchLog.Athlete == AthleteWinnerEnum.Blue)
                        {
                            athleteCell.Foreground = new SolidColorBrush(Color.FromRgb(33, 150, 243)); // Azul
                        }
                        else if (matchLog.Athlete == AthleteWinnerEnum.Red)
                        {
                            athleteCell.Foreground = new SolidColorBrush(Color.FromRgb(244, 67, 54)); // Vermelho
                        }
                    
                    }
                }
            };
        }

        /// <summary>
        /// The reason column's header comes from a separate label set, GetLabelsMotivoVitoria,
        /// while the other columns use the fight-log labels.
        /// </summary>
        public void ConfiguraLabels()
        {
            var language = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language)!;

            ILabelsLogDaLuta labels = language.GetLabelsLogDaLuta;
            colHora.Header = labels.ColunaHora;
            colRound.Header = labels.ColunaRound;
            colTempo.Header = labels.ColunaTempo;
            colGolpe.Header = labels.ColunaGolpe;
            colAtleta.Header = labels.ColunaAtleta;
            colOrigem.Header = labels.ColunaOrigem;
            colEvento.Header = labels.ColunaEvento;
            colPontos.Header = labels.ColunaPontos;
            colPlacar.Header = labels.ColunaPlacar;
            colMotivo.Header = language.GetLabelsMotivoVitoria.Coluna;
        }
    }
}
