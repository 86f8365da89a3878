/*
 * Image subclass that adds no members or behaviour beyond its own type.
 */
using Xamarin.Forms;

namespace EventDrones1._4{
	public class CircularProfileImageToRender: Image{

		public CircularProfileImageToRender(){
		}

	}
}
