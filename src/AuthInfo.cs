/// <summary>
/// What the server knows of an authenticated connection: whose account it is and which character it plays.
/// </summary>
public class AuthInfo
{
    public System.Guid playerIdentifer;
    public int characterID;
}
