// The head's resource ids, as the Android build names them.
namespace EventDrones1._4.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int label_background = 2130903078;
			public const int login_button = 2130903084;
			public const int register_button = 2130903099;
			public const int logo = 2130837699;
			public const int icon = 2130837700;
		}

		public partial class Layout
		{
			public const int event_row = 2130903079;
			public const int event_row_selected = 2130903080;
		}

		public partial class Id
		{
			public const int club_name = 2131361917;
			public const int begin = 2131361918;
			public const int address = 2131361920;
		}
	}
}
