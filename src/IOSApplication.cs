/// <summary>
/// Exposes IDFA and IDFV identifier properties, and each of them returns an empty string.
/// </summary>
public class IOSApplication {
    private static string mIDFA;
    public static string IDFA {
        get {
            return string.Empty;
        }
    } 

    private static string mIDFV;
    public static string IDFV {
        get {
            return string.Empty;
        }
    }

}
