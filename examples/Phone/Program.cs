// Does Android's part: boots the stand-in phone with the head, whose MainActivity is the launcher.
// Options: --data FOLDER (the app's personal folder), --proxy HOST:PORT and --cert FILE (the server
// stand-in), --gps LAT,LON (the phone's position).
return Android.Phone.Run(typeof(EventDrones1._4.Droid.MainActivity).Assembly, args);
