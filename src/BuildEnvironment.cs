/// <summary>
/// Server environment a build was made for; BuildInfo reads it from the build defines and
/// BackendSettings picks the matching environment settings.
/// </summary>
public enum BuildEnvironment
{
    Unknown = 0,
    Prod = 1,
    Stage = 2,
    Dev = 3,
}
