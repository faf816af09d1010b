namespace CrossCutting.Settings.Labels.Interfaces;

/// <summary>Texts of the results system link: loading a fight, the fight list and the settings tab.</summary>
public interface ILabelsOvr
{
    string TituloMensagem { get; }
    string BotaoCarregar { get; }
    string NaoConfigurada { get; }
    string Buscando { get; }
    // {0} the failure
    string ErroBusca { get; }
    // {0} court
    string NenhumaLuta { get; }
    // {0} error message
    string ErroGravar { get; }
    string SituacaoDisponivel { get; }
    string SituacaoCarregada { get; }
    string SituacaoEmAndamento { get; }
    string SituacaoDesconhecida { get; }
    // {0} fight number, {1} its situation
    string ConfirmarLutaOcupada { get; }
    // {0} fight number, {1} blue name, {2} red name
    string LutaCarregada { get; }
    // {0} the fight's configuration, {1} the current one
    string AvisoConfiguracao { get; }
    // {0} court
    string TituloJanelaLutas { get; }
    string ColunaNumero { get; }
    string ColunaFase { get; }
    string ColunaSituacao { get; }
    string ColunaAzul { get; }
    string ColunaVermelho { get; }
    string ColunaCategoria { get; }
    string ColunaConfiguracao { get; }
    string Carregar { get; }
    string Cancelar { get; }
    string Aba { get; }
    string Titulo { get; }
    string ParearTitulo { get; }
    string ParearAjuda { get; }
    string ParearCodigo { get; }
    string ParearBotao { get; }
    string ParearManual { get; }
    string Ajuda { get; }
    string UrlAtual { get; }
    string Nenhuma { get; }
    string NovaUrl { get; }
    string NovaUrlDica { get; }
    string Quadra { get; }
    string Habilitar { get; }
    string TestarConexao { get; }
    string Salvar { get; }
    string ReenviarRecusados { get; }
    string EstadoDesabilitado { get; }
    string EstadoNaoConfigurado { get; }
    // {0} time of the last contact
    string EstadoConectado { get; }
    string EstadoSemConexao { get; }
    string EstadoTokenInvalido { get; }
    string EstadoAguardando { get; }
    string EstadoTestando { get; }
    // {0} count; appended to the state phrase
    string Pendentes { get; }
    string Recusados { get; }
    string UrlInvalida { get; }
    string QuadraInvalida { get; }
    string Salvo { get; }
    string ParearCodigoFormato { get; }
    string Pareando { get; }
    // {0} event, {1} area, {2} court
    string ParearSucesso { get; }
    string TesteOk { get; }
    // {0} the failure
    string TesteFalhou { get; }
    string ParearRecusado { get; }
    string ParearMuitasTentativas { get; }
    string ParearSemConexao { get; }
    // {0} the server's message
    string ParearFalhou { get; }
    string RecusadosReenviados { get; }
    // {0} results not yet sent
    string ConfirmarTrocaDeUrl { get; }
}
