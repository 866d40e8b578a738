namespace TorviZo.Agent.Core;

/// <summary>
/// Appends one line per call to logs/agent.log under the program's base directory. Writing never
/// throws: callers log from inside their own catch blocks.
/// </summary>
public static class FileLogger
{
    private static readonly object Sync = new();

    public static void Info(string message) => Write("INFO", message);

    public static void Warn(string message) => Write("WARN", message);

    public static void Error(string message) => Write("ERROR", message);

    private static void Write(string level, string message)
    {
        try
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "logs");
            var line = $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss zzz} {level} {message}{Environment.NewLine}";

            lock (Sync)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "agent.log"), line);
            }
        }
        catch
        {
        }
    }
}
