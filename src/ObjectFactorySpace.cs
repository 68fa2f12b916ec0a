/// <summary>
/// Space a spawn option is given in; None leaves that value as it is.
/// </summary>
public enum ObjectFactorySpace
{
	None,
	Local,
	World
}
