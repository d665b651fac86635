/*
 * Lets an editing controller overwrite its object's state from a new value.
 */
namespace R3.Avalanche.Types
{
	public interface IUndoableEditingController<T>
	{
		void UpdateObjectStateFrom(T newValue);
	}
}
