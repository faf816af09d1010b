using Domain.Entities;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace Data;

/// <summary>
/// The local database: a SQLite file whose schema is created on first use.
/// </summary>
public class BaseContext : DbContext
{
    private static readonly object Trava = new();
    private static string? _caminhoPreparado;

    /// <summary>
    /// The database file. A test or a second copy of the program may point it elsewhere.
    /// </summary>
    public static string CaminhoBanco { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ScoreTaekwondo", "ScoreTaekwondo.db");

    /// <summary>
    /// Where the unusable file found at CaminhoBanco was moved to before a new one was created;
    /// null otherwise.
    /// </summary>
    public static string? CaminhoBackupBanco { get; private set; }

    // Relations by convention: a rules row refers to its MatchConfiguration (its own table, read
    // with Include) and each MatchLog to its fight through FightId.
    public DbSet<GlobalRulesModel> GlobalRules => Set<GlobalRulesModel>();

    public DbSet<Fight> Fights => Set<Fight>();

    public DbSet<MatchLog> MatchLogs => Set<MatchLog>();

    public BaseContext()
    {
        lock (Trava)
        {
            string caminho = CaminhoBanco;
            if (_caminhoPreparado == caminho)
            {
                return;
            }

            CaminhoBackupBanco = null;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(caminho))!);
            if (File.Exists(caminho) && !SustentaOModelo(caminho))
            {
                string copia = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(caminho))!,
                    $"{Path.GetFileNameWithoutExtension(caminho)}-{DateTime.Now:yyyyMMdd-HHmmss}{Path.GetExtension(caminho)}");
                File.Move(caminho, copia);
                CaminhoBackupBanco = copia;
            }

            Database.EnsureCreated();
            _caminhoPreparado = caminho;
        }
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.UseSqlite(TextoDeConexao(CaminhoBanco, true));
    }

    private static string TextoDeConexao(string caminho, bool pooling) =>
        new SqliteConnectionStringBuilder { DataSource = caminho, Pooling = pooling }.ToString();

    /// <summary>
    /// False when the file is not a database, or when it has tables but lacks one of the model's
    /// tables or columns. A file without any table is simply filled by EnsureCreated.
    /// </summary>
    private bool SustentaOModelo(string caminho)
    {
        try
        {
            // Without pooling, so no handle stays open on a file about to be moved.
            using SqliteConnection conexao = new(TextoDeConexao(caminho, false));
            conexao.Open();
            using SqliteCommand comando = conexao.CreateCommand();
            comando.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table'";
            if (Convert.ToInt64(comando.ExecuteScalar()) == 0)
            {
                return true;
            }

            comando.CommandText = "SELECT name FROM pragma_table_info($tabela)";
            SqliteParameter tabela = comando.Parameters.Add("$tabela", SqliteType.Text);
            foreach (var entidade in Model.GetEntityTypes())
            {
                tabela.Value = entidade.GetTableName();
                HashSet<string> colunas = [];
                using (SqliteDataReader leitor = comando.ExecuteReader())
                {
                    while (leitor.Read())
                    {
                        colunas.Add(leitor.GetString(0));
                    }
                }

                if (entidade.GetProperties().Any(p => !colunas.Contains(p.GetColumnName())))
                {
                    return false;
                }
            }

            return true;
        }
        catch (SqliteException)
        {
            return false;
        }
    }
}
