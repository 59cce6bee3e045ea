/// <summary>
/// Four fixed values exposed as read-only static properties: three ints and one separator byte.
/// </summary>
public static class Constants
{
    public static int THEME_RESERVED {
        get { return 128; }
    }
    public static int LEVEL_RESERVED {
        get { return 59; }
    }
    public static int FILE_RESERVED {
        get { return 16; }
    }
    public static byte SEPARATOR {
        get { return 254; }
    }
}
