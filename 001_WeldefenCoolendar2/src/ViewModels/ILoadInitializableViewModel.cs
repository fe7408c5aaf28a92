/*
 * Contract with one parameterless method, InitializeLoadAsync, which returns void.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public interface ILoadInitializableViewModel {

        void InitializeLoadAsync();
    }
}
