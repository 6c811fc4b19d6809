/// <summary>
/// How the player last signed in (container "login").
/// </summary>
public class LoginInfo : You42.Core.Client.Object
{
	/// <summary>
	/// An AuthenticationMethods value.
	/// </summary>
	public int Method;
	public string Email;
	public string Password;
	public string Token;
}
