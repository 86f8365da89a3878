namespace EventDrones1._4.Droid
{
	/// <summary>
	/// The gallery pick modes: 0 is the profile picture, saved under the user's uuid.
	/// </summary>
	public enum UploadMode
	{
		avatar = 0
	}
}
