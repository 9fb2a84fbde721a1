/*
 * Two deletion choices: DeleteAndMove or DeleteAll.
 */
namespace LorneTro.ViewModels {
    public enum DeletionMode
    {
        DeleteAndMove,
        DeleteAll
    }
}
