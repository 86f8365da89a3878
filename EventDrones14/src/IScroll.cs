/*
 * Contract through which shared code asks a platform view to scroll to a position.
 */
namespace EventDrones1._4
{
    public interface IScroll
    {

        void scrolling(int position);
        
    }
}
