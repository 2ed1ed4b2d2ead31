// A popup a page keeps in its list (FUIPopup, FUIPopupUnit).
public interface IUIPopup
{
	FItem Item { get; }

	FNode Node { get; }

	FNode DismissNode { get; set; }

	void TransitionOut ();

	void ReLayout ();
}
