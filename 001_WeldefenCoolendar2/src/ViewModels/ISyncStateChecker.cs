/*
 * Contract with one method returning whether state is currently synchronized.
 */
namespace Weldefen.Coolendar2.ViewModels {
    public interface ISyncStateChecker {

        bool IsCurrentlySynchronized();
    }



}
