/*
 * Keeps a grid of the active fights in step with the database: every reload reads the active Fight
 * rows, ordered by match number, into an observable collection that the DataGrid binds to. Grid
 * edits, logo uploads and logo clears each write one fight through SaveFight, and each call opens
 * its own short-lived context. CSV import and "clear all" change many rows in a single context and
 * then reload. In selection mode, double-clicking a row or pressing its select button stores the
 * fight in SelectedFight and closes the dialog with a true result.
 */
using System;
using System.Collections.Generic;
using CrossCutting.Settings;
using CrossCutting.Settings.Labels.Implementation;
using Domain.Entities;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Data;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Service;
using Service.Wt;
using Application.Views.Converters;
using Button = System.Windows.Controls.Button;

namespace Application.Views
{
    /// <summary>
    /// Window for creating and managing fights
    /// </summary>
    public partial class FrmFightManager : Window
    {
        /// <summary>
        /// Rows shown in the grid; LoadFights replaces the whole collection on each reload, so any
        /// reference to the old instance goes stale. Rows added by btnAddRow_Click live only here
        /// until SaveFight inserts them.
        /// </summary>
        private ObservableCollection<Fight> _fights = new ObservableCollection<Fight>();
        /// <summary>
        /// Also feeds LutaComLogConverter, which learns which of the loaded fights have log
        /// entries.
        /// </summary>
        private readonly MatchLogService _matchLogService = new();

        /// <summary>
        /// Gets or sets whether the form is in selection mode
        /// </summary>
        public bool IsSelectionMode { get; set; }

        /// <summary>
        /// Gets the selected fight
        /// </summary>
        public Fight SelectedFight { get; private set; }

        public FrmFightManager()
        {
            InitializeComponent();
            ConfigureLabels();
            // Labels are set before the first load, so the "no fights" text is already in place if
            // the load returns nothing.
            LoadFights();
        }

        private void ConfigureLabels()
        {
            // Labels are read from the language currently set in GlobalRules; changing the
            // language later does not relabel an open window.
            var labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsMatchManager;

            this.Title = labels.FightManagerTitle;
            colAtletaAzul.Header = labels.BlueAthlete;
            colSiglaAzul.Header = labels.BlueSigla;
            colAtletaVermelho.Header = labels.RedAthlete;
            colSiglaVermelha.Header = labels.RedSigla;
            colMatchLog.Header = labels.MatchLog;
            colSelecionar.Header = labels.Select;
            this.Resources["TextoVerHistorico"] = labels.ViewMatchLog;
            this.Resources["TextoSelecionar"] = labels.Select;
            txtSemLutas.Text = labels.NoFightsRegistered;
            runAddRowLabel.Text = $"➕ {labels.AddRow}";
            btnReorder.Content = labels.ReorderByFightNumber;
            btnClearAll.Content = labels.ClearAll;
            btnCarregarOvr.Content = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsOvr.BotaoCarregar;
        }

        private void LoadFights()
        {
            try
            {
                using var context = new BaseContext();
                // MatchNumber is a string, so the order is textual; zero-padding to three digits
                // keeps "007" before "010", as a numeric sort would.
                var fights = context.Fights
                    .Where(f => f.IsActive)
                    .OrderBy(f => f.MatchNumber)
                    .ToList();

                // The ids that have logs are handed over before ItemsSource is reassigned, so the
                // bindings created for the new rows read the current set.
                LutaComLogConverter.DefinirLutasComLog(
                    _matchLogService.ObterLutasComLog(fights.Select(f => f.Id)));

                _fights = new ObservableCollection<Fight>(fights);
                dgvFights.ItemsSource = _fights;
            }
            catch (Exception ex)
            {
                // If the load fails, _fights and the grid keep their previous contents.
                var labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsMatchManager;
                MessageBox.Show(
                    string.Format(labels.ErrorLoadingFights, ex.Message),
                    "Erro",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Adds an unsaved row (Id stays 0) and opens its first cell for editing; committing that
        /// edit reaches SaveFight, which inserts it.
        /// </summary>
        private void btnAddRow_Click(object sender, RoutedEventArgs e)
        {
            // The next number comes from the rows already loaded, e.g. "001", "002", "005" give
            // "006".
            var newFight = new Fight
            {
                MatchNumber = GetNextMatchNumber(),
                BlueAthleteName = string.Empty,
                RedAthleteName = string.Empty,
                BlueSigla = string.Empty,
                RedSigla = string.Empty,
                IsActive = true,
                CreatedAt = DateTime.Now
            };

            _fights.Add(newFight);

            dgvFights.ScrollIntoView(newFight);
            // The current cell and the cell selection must both point at the new row before
            // BeginEdit, or BeginEdit would open the editor on whatever cell was current before.
            var cellInfo = new DataGridCellInfo(newFight, dgvFights.Columns[0]);
            dgvFights.CurrentCell = cellInfo;
            dgvFights.SelectedCells.Clear();
            dgvFights.SelectedCells.Add(cellInfo);
            dgvFights.BeginEdit();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F2 acts as a shortcut for the add-row button and goes through the same handler.
            if (e.Key == Key.F2)
            {
                btnAddRow_Click(sender, e);
            }
        }

        private void btnReorder_Click(object sender, RoutedEventArgs e)
        {
            // Open edits are committed first so the row-edit handler saves them before the reload
            // throws away the current row objects.
            CommitPendingEdits();
            LoadFights();
        }

        private async void btnCarregarOvr_Click(object sender, RoutedEventArgs e)
        {
            // Passes CommitPendingEdits as a callback. A null result ends the handler with no
            // reload and no message.
            CargaOvr? carga = await SeletorLutaOvr.SelecionarAsync(this, btnCarregarOvr, CommitPendingEdits);
            if (carga == null)
            {
                return;
            }

            // The reload comes before the summary so the grid already shows the loaded fight while
            // the message box is open.
            LoadFights();

            var labels = SeletorLutaOvr.Labels;
            string resumo = SeletorLutaOvr.DescreverCarga(carga.Ovr);
            MatchConfiguration configuracaoAtual = GlobalRules.GetInstance().GeneralConfiguration;
            // The warning is added only when the configuration carried in the load differs from
            // the current GlobalRules configuration; both are described side by side.
            if (CargaDeLutaWt.ConfiguracaoDiverge(carga.Ovr.Configuracao, configuracaoAtual))
            {
                resumo += Environment.NewLine + Environment.NewLine
                    + string.Format(labels.AvisoConfiguracao,
                        CargaDeLutaWt.Descrever(carga.Ovr.Configuracao),
                        CargaDeLutaWt.Descrever(configuracaoAtual));
            }

            MessageBox.Show(resumo, labels.TituloMensagem, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnClearAll_Click(object sender, RoutedEventArgs e)
        {
            var labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsMatchManager;
            var result = MessageBox.Show(
                labels.ConfirmClearAll,
                "Confirmação",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            // Anything other than Yes, including closing the dialog, leaves the data untouched.
            if (result != MessageBoxResult.Yes)
                return;

            try
            {
                using var context = new BaseContext();
                // A soft delete: rows stay in the table with IsActive false. Because the load, the
                // CSV lookup and the grid all filter on IsActive, these fights disappear and their
                // match numbers are free to use again.
                context.Fights.Where(f => f.IsActive).ToList().ForEach(f => f.IsActive = false);
                context.SaveChanges();

                LoadFights();
                MessageBox.Show(
                    labels.AllFightsClearedSuccess,
                    "Sucesso",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    string.Format(labels.ErrorClearingFights, ex.Message),
                    "Erro",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void dgvFights_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Upserts one fight per CSV line with the fields number, blue name, blue logo (base64),
        /// red name, red logo (base64). Everything is written with one SaveChanges at the end, so
        /// an exception before that point stores none of the lines.
        /// </summary>
        private void btnImportCsv_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Filter = "CSV (*.csv)|*.csv",
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false
            };

            if (dialog.ShowDialog() != true)
                return;

            try
            {
                // The whole file is read into memory; an empty file still saves nothing, reloads
                // and reports 0.
                var lines = File.ReadAllLines(dialog.FileName);
                var imported = 0;

                using var context = new BaseContext();
                foreach (var line in lines)
                {
                    if (string.IsNullOrWhiteSpace(line))
                        continue;

                    var values = ParseCsvLine(line);
                    // Lines with fewer than five fields are skipped without notice, and fields
                    // after the fifth are ignored.
                    if (values.Length < 5)
                        continue;

                    // Normalized the same way as grid edits, so "7" in the file matches an
                    // existing "007" fight.
                    var matchNumber = NormalizeMatchNumber(values[0].Trim());
                    var blueAthlete = values[1].Trim();
                    var blueLogo = ParseBase64(values[2].Trim());
                    var redAthlete = values[3].Trim();
                    var redLogo = ParseBase64(values[4].Trim());

                    // Only active fights are matched. An update overwrites the names and both
                    // logos but keeps the existing siglas.
                    var existing = context.Fights.FirstOrDefault(f => f.IsActive && f.MatchNumber == matchNumber);
                    // A blank or invalid logo field becomes null here, so it clears a logo already
                    // stored on the matched fight.
                    if (existing != null)
                    {
                        existing.BlueAthleteName = blueAthlete;
                        existing.BlueLogoAcademia = blueLogo;
                        existing.RedAthleteName = redAthlete;
                        existing.RedLogoAcademia = redLogo;
                    }
                    else
                    {
                        context.Fights.Add(new Fight
                        {
                            MatchNumber = matchNumber,
                            BlueAthleteName = blueAthlete,
                            BlueLogoAcademia = blueLogo,
                            BlueSigla = string.Empty,
                            RedAthleteName = redAthlete,
                            RedLogoAcademia = redLogo,
                            RedSigla = string.Empty,
                            IsActive = true,
                            CreatedAt = DateTime.Now
                        });
                    }

                    // The count covers both updates and inserts, not only new fights.
                    imported++;
                }

                context.SaveChanges();
                LoadFights();
                MessageBox.Show($"{imported} luta(s) importada(s) com sucesso.", "Importação", MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Failures in the file read, a lookup query or SaveChanges all end up here.
                MessageBox.Show($"Erro ao importar CSV: {ex.Message}", "Erro", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Splits one CSV line on commas that lie outside double quotes. Inside quotes, a doubled
        /// quote stands for one literal quote. For example, a,"b,c","d""e" gives a | b,c | d"e.
        /// </summary>
        private static string[] ParseCsvLine(string line)
        {
            var values = new List<string>();
            var current = new System.Text.StringBuilder();
            // Quotes switch this flag wherever they appear, not only at the start of a field, and
            // the quote characters themselves are never copied.
            bool inQuotes = false;

            for (int i = 0; i < line.Length; i++)
            {
                var ch = line[i];

                if (ch == '"')
                {
                    // The look-ahead only runs while inside quotes, so "" outside quotes just
                    // switches the flag twice and adds nothing.
                    if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        current.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = !inQuotes;
                    }
                    continue;
                }

                // Commas inside quotes are kept as text and do not start a new field.
                if (ch == ',' && !inQuotes)
                {
                    values.Add(current.ToString());
                    current.Clear();
                    continue;
                }

                current.Append(ch);
            }

            // The last field is always added, so "1,Ana,,Bia," gives five fields (the last one
            // empty) and an empty line would give one empty field.
            values.Add(current.ToString());
            return values.ToArray();
        }

        /// <summary>
        /// Blank input and input that is not valid base64 both return null rather than throwing, so
        /// a bad logo never stops the import.
        /// </summary>
        private static byte[] ParseBase64(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;

            try
            {
                return Convert.FromBase64String(value);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Does nothing outside selection mode, so double-clicking in normal mode falls through to
        /// ordinary grid editing.
        /// </summary>
        private void dgvFights_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!IsSelectionMode)
                return;

            // With no selected cell, FirstOrDefault returns a default DataGridCellInfo whose Item
            // is null, so the pattern fails and nothing happens.
            if (dgvFights.SelectedCells.FirstOrDefault().Item is Fight fight)
            {
                SelectFightAndCloseWith(fight);
            }
        }

        /// <summary>
        /// The button sits inside a row, so its DataContext is that row's Fight.
        /// </summary>
        private void btnSelectFight_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button)
                return;

            if (button.DataContext is not Fight fight)
                return;

            // The grid jumps to and focuses the fight even outside selection mode, where the click
            // does nothing else.
            dgvFights.ScrollIntoView(fight);
            if (dgvFights.Columns.Count > 0)
            {
                dgvFights.CurrentCell = new DataGridCellInfo(fight, dgvFights.Columns[0]);
            }

            if (IsSelectionMode)
            {
                SelectFightAndCloseWith(fight);
            }
        }

        private void dgvFights_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Cancelled edits (Escape) are neither normalized nor saved.
            if (e.EditAction != DataGridEditAction.Commit)
                return;

            // Check if edited item is a Fight
            if (e.Row.Item is not Fight editedFight)
                return;

            // Save the fight after cell edit ends
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // This runs after CellEditEnding has returned and the edited value has been
                // written to the Fight, so the normalization and the save see the new text instead
                // of the old one.
                dgvFights.CommitEdit(DataGridEditingUnit.Cell, true);
                // Padded here, once the binding has written the typed value. Matches a
                // CSV-imported number, since both paths pad to three digits: "7" becomes "007".
                // Longer values are kept, so "1234" stays as it is. Blank input becomes an
                // empty string.
                editedFight.MatchNumber = NormalizeMatchNumber(editedFight.MatchNumber);
                SaveFight(editedFight);
            }));
        }

        private void dgvFights_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            if (e.EditAction != DataGridEditAction.Commit)
                return;

            // Check if edited item is a Fight
            if (e.Row.Item is not Fight editedFight)
                return;

            // A row commit saves the whole fight again. If SaveFight's insert assigns a
            // database-generated key, repeated saves of a new row take the update branch and do
            // not insert it twice.
            SaveFight(editedFight);
        }

        /// <summary>
        /// The cell is committed first so its value reaches the Fight. The row commit then raises
        /// RowEditEnding, which saves it synchronously.
        /// </summary>
        private void CommitPendingEdits()
        {
            dgvFights.CommitEdit(DataGridEditingUnit.Cell, true);
            dgvFights.CommitEdit(DataGridEditingUnit.Row, true);
        }

        /// <summary>
        /// Only numbers that parse as integers count; text such as "A1" is skipped. Examples: no
        /// rows give "001", "009" and "012" give "013", and "999" gives "1000" because PadLeft
        /// never cuts.
        /// </summary>
        private string GetNextMatchNumber()
        {
            var maxNumber = 0;
            foreach (var fight in _fights)
            {
                // Only the fights currently in _fights are looked at, so fights cleared by "clear
                // all" do not raise the next number.
                if (int.TryParse(fight.MatchNumber, out var numeric) && numeric > maxNumber)
                {
                    maxNumber = numeric;
                }
            }

            return (maxNumber + 1).ToString().PadLeft(3, '0');
        }

        private static string NormalizeMatchNumber(string matchNumber)
        {
            if (string.IsNullOrWhiteSpace(matchNumber))
                return string.Empty;

            // Trims first and then pads on the left to three characters, whatever they are: " 7 "
            // becomes "007" and "A" becomes "00A".
            return matchNumber.Trim().PadLeft(3, '0');
        }

        /// <summary>
        /// Writes one fight with a new context. Errors are shown to the user and not rethrown, so
        /// callers such as the logo handlers carry on and refresh the grid either way.
        /// </summary>
        private void SaveFight(Fight editedFight)
        {
            try
            {
                using var context = new BaseContext();

                // An Id of 0 marks a row that has not been stored yet, such as one made by
                // btnAddRow_Click.
                if (editedFight.Id == 0)
                {
                    // New fight
                    editedFight.CreatedAt = DateTime.Now;
                    editedFight.IsActive = true;
                    // The grid's own Fight instance is the one attached and inserted, so any key
                    // the database generates is written back onto the object the row shows.
                    context.Fights.Add(editedFight);
                }
                else
                {
                    // Update existing
                    var existingFight = context.Fights.Find(editedFight.Id);
                    // If no row with this Id exists, nothing changes and SaveChanges has no work
                    // to do, with no message. IsActive and CreatedAt are never copied over in this
                    // branch.
                    if (existingFight != null)
                    {
                        existingFight.MatchNumber = editedFight.MatchNumber;
                        existingFight.BlueAthleteName = editedFight.BlueAthleteName;
                        existingFight.RedAthleteName = editedFight.RedAthleteName;
                        existingFight.BlueSigla = editedFight.BlueSigla;
                        existingFight.RedSigla = editedFight.RedSigla;
                        existingFight.BlueLogoAcademia = editedFight.BlueLogoAcademia;
                        existingFight.RedLogoAcademia = editedFight.RedLogoAcademia;
                    }
                }

                // One SaveChanges per call, so each edit or logo change is stored at once.
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                var labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsMatchManager;
                MessageBox.Show(
                    string.Format(labels.ErrorSavingFight, ex.Message),
                    "Erro",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The upload button's Tag carries the row's Fight. A cancelled file dialog leaves the
        /// fight unchanged and triggers no save.
        /// </summary>
        private void btnBlueLogoUpload_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button { Tag: Fight fight })
                return;

            var imageBytes = PickImageBytes();
            if (imageBytes == null)
                return;

            fight.BlueLogoAcademia = imageBytes;
            SaveFight(fight);
            // Items.Refresh rebuilds every row's bindings so the logo column shows the new bytes;
            // the same call follows each logo change below.
            dgvFights.Items.Refresh();
        }

        private void btnRedLogoUpload_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button { Tag: Fight fight })
                return;

            var imageBytes = PickImageBytes();
            if (imageBytes == null)
                return;

            fight.RedLogoAcademia = imageBytes;
            SaveFight(fight);
            dgvFights.Items.Refresh();
        }

        /// <summary>
        /// The logo is cleared with no confirmation and saved straight away.
        /// </summary>
        private void btnBlueLogoClear_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button { Tag: Fight fight })
                return;

            fight.BlueLogoAcademia = null;
            SaveFight(fight);
            dgvFights.Items.Refresh();
        }

        private void btnRedLogoClear_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button { Tag: Fight fight })
                return;

            fight.RedLogoAcademia = null;
            SaveFight(fight);
            dgvFights.Items.Refresh();
        }

        /// <summary>
        /// Returns null only when the dialog is cancelled. Otherwise it returns the raw file bytes,
        /// with no check that they form a valid image.
        /// </summary>
        private static byte[]? PickImageBytes()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Imagens (*.PNG;*.JPG;*.JPEG)|*.PNG;*.JPG;*.JPEG",
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false
            };

            if (dialog.ShowDialog() != true)
                return null;

            // The whole file is loaded into memory and is stored later as the logo byte array.
            return File.ReadAllBytes(dialog.FileName);
        }

        /// <summary>
        /// The window has to have been opened with ShowDialog, because WPF throws when DialogResult
        /// is set on a window that is not modal.
        /// </summary>
        private void SelectFightAndCloseWith(Fight fight)
        {
            SelectedFight = fight;
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Gets the currently selected fight
        /// </summary>
        /// <returns>Selected fight or null</returns>
        public Fight? GetSelectedFight()
        {
            // The same first-selected-cell rule as the double-click handler: with nothing
            // selected, the default cell has a null Item and null is returned.
            if (dgvFights.SelectedCells.FirstOrDefault().Item is Fight fight)
            {
                return fight;
            }
            return null;
        }

        private void btnMatchLog_Click(object sender, RoutedEventArgs e)
        {
            var labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsMatchManager;
            // The button's Tag holds the row's Fight; with no Fight there, the handler returns
            // without a message.
            var fight = (sender as FrameworkElement)?.Tag as Fight;
            if (fight == null)
                return;

            try
            {
                var logs = _matchLogService.ObterLogsDaLuta(fight.Id);
                // No log entries gives an information message instead of an empty history window.
                if (logs.Count == 0)
                {
                    MessageBox.Show(labels.NoMatchLogForFight, labels.MatchLog, MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }

                var header = string.Format(labels.MatchLogHeader, fight.MatchNumber, fight.BlueAthleteName,
                    fight.RedAthleteName);
                // The header is filled in from the fight's number and both athlete names. Owner
                // keeps the history window above this one while it runs as a modal dialog.
                var historyWindow = new FrmMatchLog(logs, header)
                {
                    Owner = this
                };
                historyWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(labels.ErrorLoadingMatchLog, ex.Message), "Erro", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
    }
}
