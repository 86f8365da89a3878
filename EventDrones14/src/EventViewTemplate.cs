/*
 * ViewCell exposing a bindable string EventId, empty by default and settable through data binding.
 */
using Xamarin.Forms;

namespace EventDrones1._4
{
	public class EventViewTemplate: ViewCell
	{
		public string EventId{
			get{ return (string)GetValue (EventIdProperty);	}
			set{ SetValue (EventIdProperty, value);	}
		}

		public static readonly BindableProperty EventIdProperty =
			BindableProperty.Create(propertyName: "EventId",
				returnType: typeof(string),
				declaringType: typeof(EventViewTemplate),
				defaultValue: "");

	}
}
