// Stand-in for the game's PHP web backend: `dotnet run --project stubs/Backend` listens on
// http://127.0.0.1:8085 unless --urls says otherwise.
static class Program
{
    static void Main(string[] args) { Backend.Build(args).Run(); }
}
