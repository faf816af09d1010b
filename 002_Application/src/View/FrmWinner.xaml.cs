/*
 * Asks which athlete won. Blue and Red set SelectedWinner and return a true DialogResult, while
 * cancel sets None and false, so callers read SelectedWinner after the dialog closes.
 */
using CrossCutting.Settings;
using Domain.Enums;
using System.Windows;

namespace Application.View
{
    /// <summary>
    /// Janela de seleção de vencedor
    /// </summary>
    public partial class FrmWinner : Window
    {
        public AthleteWinnerEnum SelectedWinner { get; private set; }

        public FrmWinner()
        {
            InitializeComponent();

            ConfiguraLabels();
        }


        public void ConfiguraLabels()
        {
            // The label text comes from the language in the global settings and is read once, at
            // construction.
            var labelsWinner = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsWinner;

            lblVictory.Text = labelsWinner.Vitory;
        }

        public void ScaleLabels(float scale)
        {
            // Sizes are multiplied in place, so repeated calls compound: 1.5 twice gives 2.25
            // times the original.
            lblAthlete.FontSize = lblAthlete.FontSize * scale;
            lblVictory.FontSize = lblVictory.FontSize * scale;
        }

        private void BtnBlue_Click(object sender, RoutedEventArgs e)
        {
            SelectedWinner = AthleteWinnerEnum.Blue;
            DialogResult = true;
            Close();
        }

        private void BtnRed_Click(object sender, RoutedEventArgs e)
        {
            SelectedWinner = AthleteWinnerEnum.Red;
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            SelectedWinner = AthleteWinnerEnum.None;
            DialogResult = false;
            Close();
        }
    }
}
