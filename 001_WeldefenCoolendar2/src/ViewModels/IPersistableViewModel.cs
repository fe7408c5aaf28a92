/*
 * Persist returns state as a string and Recover takes such a string back.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public interface IPersistableViewModel {

        string Persist();

        void Recover(string persistedData);
    }

}
