/*
 * Exercises the SQLite-backed context on a throwaway database: each test points the static
 * BaseContext.CaminhoBanco at a file in its own temporary folder, and Dispose restores the old
 * path, releases pooled connections and deletes the folder. Results are read back through a second
 * context or MatchLogService, so they come from the file and not from objects still tracked in
 * memory.
 */
using Data;
using Domain.Entities;
using Domain.Enums;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Service;

namespace Tests.Data;

public sealed class DataTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so this captures the path in force
    /// before the test redirects it.
    /// </summary>
    private readonly string _caminhoOriginal = BaseContext.CaminhoBanco;
    private readonly string _pasta = Directory.CreateTempSubdirectory("dados").FullName;

    public DataTests() => BaseContext.CaminhoBanco = Path.Combine(_pasta, "banco.db");

    public void Dispose()
    {
        BaseContext.CaminhoBanco = _caminhoOriginal;
        // Pooled connections can keep the database file open, which would make the folder delete
        // below fail.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_pasta, true);
    }

    [Fact]
    public void PrimeiraExecucaoCriaOEsquemaEGuardaAsRegrasPadrao()
    {
        using (BaseContext context = new())
        {
            // As FrmManager.LoadInitialConfig writes it on an empty database.
            context.GlobalRules.Add(new GlobalRulesModel
            {
                Language = LanguageEnum.PT_BR,
                Logo = [],
                MatchConfiguration = new MatchConfiguration
                {
                    DifferentialScore = 15, MaxGamJeom = 5, Rounds = 3,
                    RoundTime = new DateTime().AddMinutes(1).AddSeconds(30),
                    KyeShiTime = new DateTime().AddMinutes(1),
                    RestTime = new DateTime().AddMinutes(1),
                    GoldenRoundTime = new DateTime().AddMinutes(1),
                    BodyLevel = 20, HeadLevel = 1, VictoryCriteria = VictoryCriteriaEnum.Points
                },
                HeadPoints = 3, HeadTechPoints = 3, BodyPoints = 2, BodyTechPoints = 2, PunchPoints = 1,
                JudgesCountToConfirm = 2
            });
            context.SaveChanges();
        }

        using BaseContext outro = new();
        // A second context sees only what reached the file; Include is needed because the related
        // MatchConfiguration is not loaded otherwise, and Single also proves exactly one rules row
        // was stored.
        GlobalRulesModel regras = outro.GlobalRules.Include(x => x.MatchConfiguration).Single();
        Assert.Null(BaseContext.CaminhoBackupBanco);
        Assert.Equal(2, regras.JudgesCountToConfirm);
        // Times are kept as a DateTime counted from its default value, so only TimeOfDay is
        // compared: 1 minute 30 seconds in, 0:01:30 out.
        Assert.Equal(new TimeSpan(0, 1, 30), regras.MatchConfiguration.RoundTime.TimeOfDay);
        Assert.Equal((15, 20, VictoryCriteriaEnum.Points), (regras.MatchConfiguration.DifferentialScore,
            regras.MatchConfiguration.BodyLevel, regras.MatchConfiguration.VictoryCriteria));
    }

    [Theory]
    [InlineData("CREATE TABLE Outra (Id INTEGER)")]
    [InlineData(null)]
    public void ArquivoInutilizavelEhPostoDeLado(string? esquemaAlheio)
    {
        if (esquemaAlheio is null)
        {
            File.WriteAllBytes(BaseContext.CaminhoBanco, [1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17]);
        }
        else
        {
            using SqliteConnection conexao = new($"Data Source={BaseContext.CaminhoBanco};Pooling=False");
            // Pooling=False lets the file close when this connection is disposed at the end of the
            // block, before BaseContext opens it.
            conexao.Open();
            using SqliteCommand comando = new(esquemaAlheio, conexao);
            comando.ExecuteNonQuery();
        }
        byte[] antes = File.ReadAllBytes(BaseContext.CaminhoBanco);

        using BaseContext context = new();

        // The query succeeds and finds no fights, so the context has built its own schema on a new
        // file.
        Assert.Equal(0, context.Fights.Count());
        string copia = BaseContext.CaminhoBackupBanco!;
        Assert.Equal(_pasta, Path.GetDirectoryName(copia));
        Assert.Equal(antes, File.ReadAllBytes(copia));
    }

    [Fact]
    public void LogsVoltamPorLutaEmOrdem()
    {
        Fight a = new() { MatchNumber = "001" }, b = new() { MatchNumber = "002" }, semLog = new() { MatchNumber = "003" };
        using (BaseContext context = new())
        {
            context.Fights.AddRange(a, b, semLog);
            // Must come before the loop: the logs below use the fight Ids assigned on save.
            context.SaveChanges();
        }

        MatchLogService servico = new();
        // Interleaved so that reading a's logs checks both the filter by fight and the order of
        // insertion.
        foreach ((Fight luta, string evento) in new[] { (a, "a1"), (b, "b1"), (a, "a2"), (a, "a3") })
        {
            servico.Salvar(new MatchLog { FightId = luta.Id, TypeOfEvent = evento });
        }

        Assert.Equal(["a1", "a2", "a3"], servico.ObterLogsDaLuta(a.Id).Select(x => x.TypeOfEvent));
        Assert.Equal(["b1"], servico.ObterLogsDaLuta(b.Id).Select(x => x.TypeOfEvent));
        // Of the ids passed in, only those with at least one log come back; semLog has none.
        Assert.Equal([a.Id], servico.ObterLutasComLog([a.Id, semLog.Id]));
    }
}
