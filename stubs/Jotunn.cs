// Stand-in for the Jotunn library: its id, which the plugin names as a dependency, and the
// configuration manager's attributes that mark a setting admin-only.
namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

public class ConfigurationManagerAttributes
{
    public bool? IsAdminOnly;
}
