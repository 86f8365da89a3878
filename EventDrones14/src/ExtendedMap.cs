/*
 * Map that handles a tap by notifying tap subscribers and then keeping a single pin at the tapped
 * point.
 */
using System;
using Xamarin.Forms.Maps;
using System.Collections.ObjectModel;
using EventDrones1._4.Model;

namespace EventDrones1._4
{
	public class ExtendedMap : Map
	{
		public int mode = 1;
		public Position lastPosition;
		public ObservableCollection<Event> eventi;
		public event EventHandler<TapEventArgs> tap;

		public ExtendedMap () : base() {

		}

		public ExtendedMap (MapSpan region) : base(region) {

		}
		public void OnTap(Position coord)
		{
			var e = new TapEventArgs ();
			e.Position = coord;
			this.OnTap (e);

		}

		/// <summary>
		/// Subscribers run before lastPosition and the pins change. Afterwards the map holds
		/// exactly one pin labelled "Event".
		/// </summary>
		protected virtual void OnTap(TapEventArgs e)
		{
			var handler = this.tap;
			if (handler != null)
			{
				handler(this, e);
			}
			lastPosition = e.Position;
			this.Pins.Clear ();
			Pin temp = new Pin ();
			temp.Position = lastPosition;
			temp.Label = "Event";
			this.Pins.Add (temp);
		}

	}
}
