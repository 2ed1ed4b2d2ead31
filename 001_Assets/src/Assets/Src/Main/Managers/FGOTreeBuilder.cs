// A named recipe for a model's game object tree (see FGOTreeManager.Define): the method that builds it for an item.
public class FGOTreeBuilder
{
	public delegate void BuildMethodDelegate( FItem item );

	public BuildMethodDelegate BuildMethod { get; protected set; }

	public FGOTreeBuilder( BuildMethodDelegate buildMethod )
	{
		BuildMethod = buildMethod;
	}
}
