/*
 * Contract for a platform component to run its own back-button handling.
 */
namespace EventDrones1._4.Model
{
    public interface NavigateBackInterface
    {
        void OnBackPressed();
    }
}
