// Runs the results system stand-in by hand on 127.0.0.1:
//   dotnet run --project stubs/ServidorWt -- [data file, default lutas.json] [port, default 5090]
// Commands: "codigo N" issues a pairing code for court N, "revogar N" revokes court N's tokens,
// an empty line stops it.

using ServidorWt;

string arquivo = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "lutas.json");
using var servidor = new Servidor(arquivo, args.Length > 1 ? int.Parse(args[1]) : 5090);
servidor.Iniciar();
Console.WriteLine($"Servidor de resultados em {servidor.Endereco}, lutas de {arquivo}");
foreach (int quadra in servidor.Quadras())
    Console.WriteLine($"Quadra {quadra}: código de pareamento {servidor.EmitirCodigo(quadra)}");

while (Console.ReadLine() is { Length: > 0 } linha)
{
    string[] partes = linha.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (partes is ["codigo", var n] && int.TryParse(n, out int quadra))
        Console.WriteLine($"Quadra {quadra}: código de pareamento {servidor.EmitirCodigo(quadra)}");
    else if (partes is ["revogar", var r] && int.TryParse(r, out quadra))
        servidor.Revogar(quadra);
    else
        Console.WriteLine("Comandos: codigo N | revogar N | linha vazia para sair");
}
