/*
 * Button subclass that adds no members or behaviour beyond its own type.
 */
using Xamarin.Forms;

namespace EventDrones1._4{
	public class LoginButtonToRender: Button{
		public LoginButtonToRender(){
		}
	}
}
