/*
 * Contract reporting saving and dirty state plus checks for saving and loading.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public interface IConfigViewModel {

        bool IsSaving { get; }

        bool IsDirty { get; }

        bool CanSave();

        bool CanLoadAsync();
    }

}
