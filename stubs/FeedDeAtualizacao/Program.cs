// Runs the update-feed stand-in by hand on 127.0.0.1:
//   dotnet run --project stubs/FeedDeAtualizacao -- <newest version> <notes> <installer file> [port, default 5080]
namespace FeedDeAtualizacao;

public static class Program
{
    public static void Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("Use: <versao> <notas> <arquivo do instalador> [porta=5080]");
            return;
        }

        using ServidorDeFeed servidor = new(args[0], args[1], Path.GetFullPath(args[2]), args.Length > 3 ? int.Parse(args[3]) : 5080);
        Console.WriteLine($"Feed em {servidor.Endereco}. Enter encerra.");
        Console.ReadLine();
    }
}
