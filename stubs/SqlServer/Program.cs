// Stand-in for SQL Server used for development and tests: command-line entry point.
// Usage: SqlServer --port N --script PATH
namespace SqlServerStandIn;

public static class Program
{
  public static int Main(string[] args)
  {
    int port = 0; string? script = null;
    for (int i = 0; i + 1 < args.Length; i++)
    {
      if (args[i] == "--port") port = int.Parse(args[++i]);
      else if (args[i] == "--script") script = args[++i];
    }
    if (script == null) { Console.Error.WriteLine("usage: SqlServer --port N --script PATH"); return 2; }
    using var srv = TdsServer.Start(port, script);
    Console.WriteLine($"listening on 127.0.0.1:{srv.Port}");
    Console.Out.Flush();
    Thread.Sleep(Timeout.Infinite);
    return 0;
  }
}
