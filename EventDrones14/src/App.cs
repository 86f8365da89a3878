/*
 * Chooses the first page at startup after loading options. If a saved profile file exists, it
 * tries to log in with it. On success it copies the connection's profile fields into the static
 * User and opens the tabbed layout. If the login fails or there is no saved profile, the user
 * lands on the Login page.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;
using EventDrones1._4.Page;
using EventDrones1._4.Model;
using EventDrones1._4.Connections;

namespace EventDrones1._4{
	public class App: Xamarin.Forms.Application{
		LoginConnection myLoginConnection;

		public App(){
			Options.LoadOptions();
			if(FileExists()){
				// A blank placeholder page stays up until the async login finishes and replaces
				// it.
				MainPage = new ContentPage();
				LoginUsingAuth();
			}else{
				MainPage = new NavigationPage(new Login());
			}
		}

		public async void LoginUsingAuth(){
			if(await AuthCheck()){
				// myLoginConnection is assigned inside AuthCheck, so these reads rely on the
				// awaited call above.
				User.Auth = myLoginConnection.Auth;
				User.Name = myLoginConnection.Name;
				User.Surname = myLoginConnection.Surname;
				User.Email = myLoginConnection.Email;
				User.Address = myLoginConnection.Address;
				User.Phone = myLoginConnection.Phone;
				User.Rank = myLoginConnection.Rank;
				User.UUID = myLoginConnection.Uuid;
				MainPage = new NavigationPage(new TabLayout());
			}else{
				MainPage = new NavigationPage(new Login());
			}
		}

		async Task<bool> AuthCheck(){
			string savedAuth = DependencyService.Get<ISaveAndLoad> ().LoadText ("Profile.txt");
			myLoginConnection = new LoginConnection ();
			return await myLoginConnection.Login (savedAuth);
		}

		bool FileExists(){
			try {
				return DependencyService.Get<ISaveAndLoad>().FileExists("Profile.txt");
			}catch(System.Exception){
				return false;
			}

		}

		protected override void OnStart (){}
		protected override void OnSleep (){}
		protected override void OnResume (){}
	}
}
