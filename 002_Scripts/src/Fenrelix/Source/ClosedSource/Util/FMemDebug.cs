using System.Diagnostics;

public static class FMemDebug
{
    // The bytes of memory the app holds (its resident set).
    public static long GetMemUsage()
    {
        return Process.GetCurrentProcess().WorkingSet64;
    }
}
