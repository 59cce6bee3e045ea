/// <summary>
/// Base of every reply; the concrete reply class is "ToC_" + the request's code.
/// </summary>
public class ToC_Base
{
}
