/*
 * Event data carrying the map Position of a tap, as filled in by ExtendedMap.OnTap.
 */
using System;

namespace EventDrones1._4
{
	public class TapEventArgs: EventArgs
	{
		public Xamarin.Forms.Maps.Position Position {
			get;
			set;
		}
	}

}
