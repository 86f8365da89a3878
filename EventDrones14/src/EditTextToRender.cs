/*
 * Entry subclass whose only addition is a public isPrefix flag, false by default.
 */
using Xamarin.Forms;

namespace EventDrones1._4{
	public class EditTextToRender: Entry{
		public bool isPrefix;
		public EditTextToRender(){
		}
	}
}
