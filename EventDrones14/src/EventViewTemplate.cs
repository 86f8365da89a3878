using Xamarin.Forms;

namespace EventDrones1._4
{
	public class EventViewTemplate: ViewCell
	{
		public string EventId{
			get{ return (string)GetValue (NameProperty);	}
			set{ SetValue (NameProperty, value);	}
		}

		public static readonly BindableProperty NameProperty =
			BindableProperty.Create(propertyName: "EventId",
				returnType: typeof(string),
				declaringType: typeof(EventViewTemplate),
				defaultValue: "");

	}
}
