// Stand-in installer: the real installer can't be had here; this one prints that it ran and exits 0.
static class Installer
{
    static void Main()
    {
        System.Console.WriteLine("stand-in installer ran");
    }
}
