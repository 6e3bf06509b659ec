/// <summary>
/// Declares a single parameterless PreLoad method.
/// </summary>
public interface IPreLoad
{
	void PreLoad();
}
