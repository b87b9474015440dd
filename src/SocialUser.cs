/// <summary>
/// A person on a social platform (Facebook): the platform's user id and, when known, the display
/// name.
/// </summary>
public class SocialUser
{
    public SocialUser(string id, string name)
    {
        this.id = id;
        this.name = name;
    }

    public string id { get; private set; }
    public string name { get; private set; }
}
