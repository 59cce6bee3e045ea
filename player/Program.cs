// The host's part, as Unity's player does it: builds scenes, runs frames, reads typed lines.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
