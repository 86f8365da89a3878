/*
 * Label subclass whose only addition is a public isBoard flag, false by default.
 */
using Xamarin.Forms;

namespace EventDrones1._4{
	public class UpBarToRender: Label{
		public bool isBoard;
		public UpBarToRender(){
		}
	}
}
