namespace ZenreVik.Tests.EntryHost
{
    static class Program
    {
        static void Main() { }
    }
}
