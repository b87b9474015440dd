using UnityEngine;

public static class BuildInfo
{
    /// <summary>
    /// We can use the build system to set this const to Prod or Stage to control behaviour
    /// </summary>
    public static BuildEnvironment currentEnvironment { get {
        BuildEnvironment env = BuildEnvironment.Unknown;
#if BUNDLE_STAGE_IP
        env = BuildEnvironment.Stage;
#elif BUNDLE_PROD_IP
        env = BuildEnvironment.Prod;
#endif

        return env;
    } }

    public static BuildEnvironment GetBuildEnvironmentFromString(string envString)
    {
        if (envString == "PROD")
        {
            return BuildEnvironment.Prod;
        }
        else if (envString == "STAGE")
        {
            return BuildEnvironment.Stage;
        }
        else if (envString == "DEV")
        {
            return BuildEnvironment.Dev;
        }
        else
        {
            return BuildEnvironment.Unknown;
        }
    }

    public static string ToEnvironmentString(this BuildEnvironment env)
    {
        switch (env)
        {
            case BuildEnvironment.Prod:
                return "PROD";
            case BuildEnvironment.Stage:
                return "STAGE";
            case BuildEnvironment.Dev:
                return "DEV";
            default:
                return "UNKNOWN";
        }
    }

    public static string GetGameVersionString()
    {
		var version = "";
		var appVersion = Application.version;
        var environment = currentEnvironment.ToEnvironmentString();

        if (currentEnvironment == BuildEnvironment.Prod)
        {
            version = string.Format("{0}", appVersion);
        }
        else
        {
            version = string.Format("{0} ({1})", appVersion, environment);
        }

		return version;
    }
}
